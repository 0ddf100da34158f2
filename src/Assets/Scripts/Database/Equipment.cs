/*
 * A serializable struct with no members, so every value is its default.
 */
using System;

namespace Assets.Scripts.Database
{
    [Serializable]
    public struct Equipment
    {
    }
}
