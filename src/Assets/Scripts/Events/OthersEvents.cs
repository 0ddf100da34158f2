/*
 * One static no-argument event and its raiser, which does nothing when no handler is subscribed.
 */
using System;

namespace Assets.Scripts.Events
{
    public static class OthersEvents
    {
        public static event Action OnAllDatabasesInizialized;

        public static void AllDatabasesInizialized()
        {
            if (OnAllDatabasesInizialized != null)
                OnAllDatabasesInizialized();
        }
    }
}
