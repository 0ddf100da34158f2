using Assets.Scripts.Database;
using Assets.Scripts.Events;
using Assets.Scripts.Network;
using static Assets.Scripts.Network.PacketsStructures;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the six catalogues received from the server as static fields. DatabasesInizialised tracks
/// them by index: 0 Equipments, 1 Items, 2 Units, 3 Vehicles, 4 Weapons, 5 WorldObjects.
/// </summary>
public class Databases : MonoBehaviour
{
    public static Assets.Scripts.Database.EquipmentsDB EquipmentsDB = new Assets.Scripts.Database.EquipmentsDB();
    public static Assets.Scripts.Database.ItemsDB ItemsDB = new Assets.Scripts.Database.ItemsDB();
    public static Assets.Scripts.Database.UnitsDB UnitsDB = new Assets.Scripts.Database.UnitsDB();
    public static Assets.Scripts.Database.VehiclesDB VehiclesDB = new Assets.Scripts.Database.VehiclesDB();
    public static Assets.Scripts.Database.WeaponsDB WeaponsDB = new Assets.Scripts.Database.WeaponsDB();
    public static Assets.Scripts.Database.WorldObjectsDB WorldObjectsDB = new Assets.Scripts.Database.WorldObjectsDB();
    /// <summary>
    /// AllDatabasesInizialized is raised only once all six flags are true.
    /// </summary>
    public static bool[] DatabasesInizialised = new bool[6];



    void Start()
    {
        PacketsManagerEvents.OnLoginReponse += OnLoginReponse;
        PacketsManagerEvents.OnDataBaseReponse += OnDataBaseReponse;
        PacketsManagerEvents.OnSendDataBaseRequest += OnSendDataBaseRequest;
    }




    /// <summary>
    /// Handlers are removed here so the static events do not keep calling a destroyed component.
    /// </summary>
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
       if(reponseresult.Result == true)
       {
            // A catalogue request is sent only after a successful login.
            PacketsManager.SendDataBaseRequest(true);
        }
   }


   /// <summary>
   /// Fresh instances and cleared flags keep data and readiness from an earlier load from counting
   /// toward the new request.
   /// </summary>
   void OnSendDataBaseRequest()
   {
        EquipmentsDB = new Assets.Scripts.Database.EquipmentsDB();
        ItemsDB = new Assets.Scripts.Database.ItemsDB();
        UnitsDB = new Assets.Scripts.Database.UnitsDB();
        VehiclesDB = new Assets.Scripts.Database.VehiclesDB();
        WeaponsDB = new Assets.Scripts.Database.WeaponsDB();
        WorldObjectsDB = new Assets.Scripts.Database.WorldObjectsDB();
        DatabasesInizialised = new bool[6];
   }


   void OnDataBaseReponse(DataBaseReponse databasereponse)
   {
        // An unrecognised name changes nothing and only re-runs the readiness check.
        switch (databasereponse.DatabaseName)
        {
            case "EquipmentsDB":
            {
                EquipmentsDB = Assets.Scripts.Database.BaseDB.Load<Assets.Scripts.Database.EquipmentsDB>(databasereponse.DatabaseJson);
                DatabasesInizialised[0] = true;
                     break;
                }

            case "ItemsDB":
            {
                ItemsDB = Assets.Scripts.Database.BaseDB.Load<Assets.Scripts.Database.ItemsDB>(databasereponse.DatabaseJson);
                 
                    // The Items flag is set only after the icons load in the scheduled task. The
                    // check at the end of this method may already have run by then, so the task
                    // checks again.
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
                            // Written back into the list so the texture is kept even if Item is a
                            // value type.
                            ItemsDB.Items[index] = updateditem;
                        }
                        DatabasesInizialised[1] = true;
                        if (DatabasesInizialised.All(d => d))
                                OthersEvents.AllDatabasesInizialized();

                    }));
                break;
            }
                
            case "UnitsDB":
                {
                    UnitsDB = Assets.Scripts.Database.BaseDB.Load<Assets.Scripts.Database.UnitsDB>(databasereponse.DatabaseJson);
                    DatabasesInizialised[2] = true;
                    break;
                }

            case "VehiclesDB":
                {
                    VehiclesDB = Assets.Scripts.Database.BaseDB.Load<Assets.Scripts.Database.VehiclesDB>(databasereponse.DatabaseJson);
                    DatabasesInizialised[3] = true;
                    break;
                }

            case "WeaponsDB":
                {
                    WeaponsDB = Assets.Scripts.Database.BaseDB.Load<Assets.Scripts.Database.WeaponsDB>(databasereponse.DatabaseJson);
                    DatabasesInizialised[4] = true;
                    break;
                }

            case "WorldObjectsDB":
                {
                    WorldObjectsDB = Assets.Scripts.Database.BaseDB.Load<Assets.Scripts.Database.WorldObjectsDB>(databasereponse.DatabaseJson);
                    DatabasesInizialised[5] = true;
                    break;
                }
        }
        if (DatabasesInizialised.All(d => d))
            OthersEvents.AllDatabasesInizialized();
    }

}
