/*
 * Keeps the six game databases in static fields and refills them from the server after login. A
 * successful login triggers a database request, whose event resets every database and all six
 * readiness flags; each database response then deserializes its JSON into the matching field and
 * sets its flag. Item icons are attached in a scheduled task, so the item flag lags behind the
 * others. Once every flag is true, AllDatabasesInizialized is raised, either from the response
 * handler or from that task.
 */
using Assets.Scripts.Database;
using Assets.Scripts.Events;
using Assets.Scripts.Network;
using static Assets.Scripts.Network.PacketsStructures;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;

public class Databases : MonoBehaviour
{
    public static EquipmentsDB EquipmentsDB = new EquipmentsDB();
    public static ItemsDB ItemsDB = new ItemsDB();
    public static UnitsDB UnitsDB = new UnitsDB();
    public static VehiclesDB VehiclesDB = new VehiclesDB();
    public static WeaponsDB WeaponsDB = new WeaponsDB();
    public static WorldObjectsDB WorldObjectsDB = new WorldObjectsDB();
    /// <summary>
    /// One readiness flag per database, in the order Equipments, Items, Units, Vehicles, Weapons,
    /// WorldObjects; the indexes used in OnDataBaseReponse must keep to this order.
    /// </summary>
    public static bool[] DatabasesInizialised = new bool[6];



    void Start()
    {
        // These are static events, so OnDestroy must remove the handlers or a destroyed component
        // would keep receiving packets.
        PacketsManagerEvents.OnLoginReponse += OnLoginReponse;
        PacketsManagerEvents.OnDataBaseReponse += OnDataBaseReponse;
        PacketsManagerEvents.OnSendDataBaseRequest += OnSendDataBaseRequest;
    }




    void OnDestroy()
    {
        PacketsManagerEvents.OnLoginReponse -= OnLoginReponse;
        PacketsManagerEvents.OnDataBaseReponse -= OnDataBaseReponse;
        PacketsManagerEvents.OnSendDataBaseRequest -= OnSendDataBaseRequest;
    }


   void Update()
    {
        
    }


   void OnLoginReponse(LoginReponseStruct reponseresult)
   {
       // A failed login sends no request, so the databases stay as they are.
       if(reponseresult.Result == true)
       {
            PacketsManager.SendDataBaseRequest(true);
        }
   }


   void OnSendDataBaseRequest()
   {
        // A new load starts with empty databases and every flag false.
        EquipmentsDB = new EquipmentsDB();
        ItemsDB = new ItemsDB();
        UnitsDB = new UnitsDB();
        VehiclesDB = new VehiclesDB();
        WeaponsDB = new WeaponsDB();
        WorldObjectsDB = new WorldObjectsDB();
        DatabasesInizialised = new bool[6];
   }


   void OnDataBaseReponse(DataBaseReponse databasereponse)
   {
        // A name matching no case changes nothing, though the completion check below still runs.
        switch (databasereponse.DatabaseName)
        {
            case "EquipmentsDB":
            {
                EquipmentsDB = BaseDB.Load<EquipmentsDB>(databasereponse.DatabaseJson);
                DatabasesInizialised[0] = true;
                     break;
                }

            case "ItemsDB":
            {
                ItemsDB = BaseDB.Load<ItemsDB>(databasereponse.DatabaseJson);
                 
                    // The icon pass runs as a scheduled task, so flag 1 is set only after it
                    // completes, not when the JSON is loaded.
                    TaskExecutorScript.ScheduleTask(new Task(() => {
                       
                        for (int index = 0; index < ItemsDB.Items.Count; index++)
                        {
                            var updateditem = ItemsDB.Items[index];
                            try
                            {
                                // If loading throws or finds nothing, the item gets the unknown icon.
                                updateditem.Texture = Resources.Load("Images/ItemsIcon/" + ItemsDB.Items[index].Icon) as Texture2D;
                                if (updateditem.Texture == null)
                                {
                                    updateditem.Texture = Resources.Load("Images/ItemsIcon/unknown") as Texture2D;
                                }
                            }
                            catch
                            {
                                updateditem.Texture = Resources.Load("Images/ItemsIcon/unknown") as Texture2D;
                            }
                            // Writes the updated copy back into the list, which is needed if Item
                            // is a value type.
                            ItemsDB.Items[index] = updateditem;
                        }
                        DatabasesInizialised[1] = true;
                        // Repeated here because the task may finish after the other five databases
                        // have arrived, when the check at the end of the handler has already seen
                        // flag 1 false.
                        if (DatabasesInizialised.All(d => d))
                                OthersEvents.AllDatabasesInizialized();

                    }));
                break;
            }
                
            case "UnitsDB":
                {
                    UnitsDB = BaseDB.Load<UnitsDB>(databasereponse.DatabaseJson);
                    DatabasesInizialised[2] = true;
                    break;
                }

            case "VehiclesDB":
                {
                    VehiclesDB = BaseDB.Load<VehiclesDB>(databasereponse.DatabaseJson);
                    DatabasesInizialised[3] = true;
                    break;
                }

            case "WeaponsDB":
                {
                    WeaponsDB = BaseDB.Load<WeaponsDB>(databasereponse.DatabaseJson);
                    DatabasesInizialised[4] = true;
                    break;
                }

            case "WorldObjectsDB":
                {
                    WorldObjectsDB = BaseDB.Load<WorldObjectsDB>(databasereponse.DatabaseJson);
                    DatabasesInizialised[5] = true;
                    break;
                }
        }
        // While the item icons are still pending this check stays false, and the task raises the
        // event instead.
        if (DatabasesInizialised.All(d => d))
            OthersEvents.AllDatabasesInizialized();
    }

}
