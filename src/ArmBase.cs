/*
 * Drives a first-person weapon held either by the local player or by a networked copy. IsControled
 * decides whether input comes from the mouse, the keyboard and the inventory, or from Fire2Input
 * and calls made from outside. Each frame, Update eases the arm between an aimed pose and a hip
 * pose and turns it back toward its start rotation, then calls Fire or Reload on button input.
 * Fire raycasts along a given direction and spawns hit effects; for the controlled arm it also
 * spends ammo and sends the shot over the network. Two timers, one for reloading and one for rate
 * of fire, gate both paths.
 */
using System;
using Assets.Scripts.Database;
using Assets.Scripts.Network;
using Assets.Scripts.Others;
using Assets.Scripts.Player;
using UnityEngine;
using Object = UnityEngine.Object;

public class ArmBase : MonoBehaviour
{
    /// <summary>
    /// When true, the arm reads local input, checks ammo and sends packets; when false, it only
    /// replays shots and uses the aim state set from outside.
    /// </summary>
    public bool IsControled = true;
    /// <summary>
    /// Aim state for a non-controlled arm, used in place of the Fire2 button both in Update and in
    /// recoil scaling.
    /// </summary>
    internal bool Fire2Input;

    public Weapon Weapon;

    public Item Item;
    /// <summary>
    /// Index into PlayerInventory.Inventory; that slot's Option1 holds the round count this arm
    /// spends and checks.
    /// </summary>
    public int SlotId;

    public string FireAnimationName = "fire";
    public string ReloadAnimationName = "reload";

    public Transform SpawnPointTransform;
    public Transform BulletHole;
    public Transform BulletHoleParticle;
    public Transform ArmsParticle;
    public Transform SpawnArmsParticle;
    public Transform BulleTransform;
    public Transform PlayerHoleParticle;

    public AudioClip FireAudioClip;
    public AudioClip ReloadAudioClip;

    public Vector3 BasePosition;
    public Vector3 BaseRotation;
    public Vector3 BaseScale;
    /// <summary>
    /// Captured in Start; Update eases position and rotation back toward these, so aiming and
    /// recoil are always measured from the first local pose.
    /// </summary>
    private Quaternion _startRotation;
    private Vector3 _startPosition;

    /// <summary>
    /// Restarted with Weapon.ReloadTime by Reload; while it is not ready, aiming is cancelled and a
    /// controlled arm cannot fire.
    /// </summary>
    private Timer _reloadTimer = new Timer(-1);
    private Timer _rateOfFireTimer = new Timer(-1);
    private bool _fire1;
    private bool _fire2;
    private bool _reload;

    void Start()
    {
        _startRotation = transform.localRotation;
        _startPosition = transform.localPosition;

        if (SpawnPointTransform)
        {
            // Subtracts the arm's starting local Euler angles from the spawn point's own local
            // angles.
            SpawnPointTransform.localEulerAngles = SpawnPointTransform.localEulerAngles - transform.localEulerAngles;
        }
    }

    void Update()
    {
        if (IsControled)
        {
            if (Weapon.CanAim)
            {
                // Aiming needs the reload timer to be ready; the grandparent transform must carry
                // MouseLook and a camera, whose ratio and field of view take the weapon's aim
                // values.
                if (Input.GetButton("Fire2") && _reloadTimer.IsReady)
                {
                    transform.parent.transform.parent.GetComponent<MouseLook>().currentAimRacio = Weapon.AimSpeedRacio;
                    transform.parent.transform.parent.camera.fieldOfView = Weapon.AimFieldOfView;
                    transform.localPosition = Vector3.MoveTowards(transform.localPosition, _startPosition, 0.9f * Time.deltaTime);
                }
            }

            // Catches every case the aiming block skipped: it restores ratio 1 and a 60 degree
            // field of view, and slides at 0.9 units per second toward a hip pose offset by (+0.1,
            // -0.05, +0.1) from the start.
            if ((!Weapon.CanAim || !Input.GetButton("Fire2") || !_reloadTimer.IsReady))
            {
                transform.parent.transform.parent.GetComponent<MouseLook>().currentAimRacio = 1f;
                transform.parent.transform.parent.camera.fieldOfView = 60;
                transform.localPosition = Vector3.MoveTowards(transform.localPosition,
                                                                new Vector3(_startPosition.x + 0.1f
                                                                            , _startPosition.y - 0.05f, _startPosition.z + 0.1f)
                                                                , 0.9f * Time.deltaTime);
            }

            // Pulls the rotation back toward the start, which undoes recoil: at 60 frames per
            // second t ≈ 4 × 0.0167 ≈ 0.067, so each frame closes about 7% of the remaining angle.
            transform.localEulerAngles = Quaternion.Slerp(transform.localRotation, _startRotation, Time.deltaTime * 4).eulerAngles;
            Debug.DrawLine(SpawnPointTransform.position, Vector3.MoveTowards(SpawnPointTransform.position, SpawnPointTransform.position + SpawnPointTransform.forward * Weapon.Range, Weapon.Range));

            // Automatic and melee weapons call Fire on every frame the button is held, limited by
            // the rate-of-fire timer; other weapons fire once per press.
            if ((Weapon.Automatique || Weapon.Melee) && Input.GetButton("Fire1"))
            {
                Fire();
            }
            else
            {
                if (Input.GetButtonDown("Fire1"))
                {
                    Fire();
                }
                else

                    if (Input.GetButtonDown("Reload"))
                    {
                        // Reload input is only looked at on frames where Fire1 was not just
                        // pressed.
                        Reload();
                    }
            }
        }
        else
        {
            // The remote arm uses the same easing, driven by Fire2Input, and leaves the camera and
            // MouseLook alone.
            if (Weapon.CanAim)
            {
                if (Fire2Input && _reloadTimer.IsReady)
                {
                    transform.localPosition = Vector3.MoveTowards(transform.localPosition, _startPosition, 0.9f * Time.deltaTime);
                }
            }

            if (!Fire2Input || !_reloadTimer.IsReady)
            {
                transform.localPosition = Vector3.MoveTowards(transform.localPosition,
                                                                new Vector3(_startPosition.x + 0.1f
                                                                            , _startPosition.y - 0.05f, _startPosition.z + 0.1f)
                                                                , 0.9f * Time.deltaTime);
            }

            transform.localEulerAngles = Quaternion.Slerp(transform.localRotation, _startRotation, Time.deltaTime * 4).eulerAngles;
            Debug.DrawLine(SpawnPointTransform.position, Vector3.MoveTowards(SpawnPointTransform.position, SpawnPointTransform.position + SpawnPointTransform.forward * Weapon.Range, Weapon.Range));
        }
    }

    public void Fire()
    {
        if (SpawnPointTransform == null)
        {
            Debug.LogError("SpawnPointTransform == null");
            return;
        }

        Fire(SpawnPointTransform.position, SpawnPointTransform.forward);
    }

    /// <summary>
    /// Takes exactly two vectors, origin then direction; null or any other length is ignored.
    /// </summary>
    void FireMessage(Vector3[] vector3s)
    {
        if (vector3s != null && vector3s.Length == 2)
        {
            Fire(vector3s[0], vector3s[1]);
        }
    }

    public void Fire(Vector3 from, Vector3 direction)
    {
        if (SpawnPointTransform == null)
        {
            Debug.LogError("SpawnPointTransform == null");
            return;
        }

        if (IsControled)
        {
            // Only the controlled arm is throttled by the timers and by ammo; a non-controlled arm
            // replays every shot it receives.
            if (!_reloadTimer.IsReady || !_rateOfFireTimer.IsReady) return;

            if (PlayerInventory.Inventory[SlotId].Option1 <= 0 && !Weapon.Melee)
            {
                return;
            }
        }

        // Holds for both kinds of arm: any positive Weapon.FireTime stops the shot here.
        if (Weapon.FireTime > 0)
        {
            return;
        }

        if (!String.IsNullOrEmpty(FireAnimationName))
        {
            animation.CrossFade(FireAnimationName, 0.2f);
        }
        if (ArmsParticle && SpawnArmsParticle)
        {
            var tempObj = (Transform)Instantiate(ArmsParticle, SpawnArmsParticle.transform.position, SpawnArmsParticle.transform.rotation);
            tempObj.parent = transform;
        }

        if (FireAudioClip != null && audio != null)
        {
            audio.PlayOneShot(FireAudioClip);
        }

        // Stays empty unless the controlled arm hits a networked player or world object; it is
        // sent with the shot either way.
        string hitTransformName = string.Empty;

        RaycastHit hit;
        if (Physics.Raycast(from, direction, out hit, Weapon.Range))
        {
            var rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);

            // A hit whose parent tag contains PlayerNetwork gets the 0.2 second player effect; any
            // other hit gets a 50 second bullet hole and a 0.2 second particle.
            if (hit.transform.parent != null && hit.transform.parent && hit.transform.parent.tag.Contains("PlayerNetwork"))
            {
                if (PlayerHoleParticle)
                {
                    var tempObj = (Transform)Instantiate(PlayerHoleParticle, hit.point, rotation);
                    tempObj.parent = hit.transform;
                    Destroy(tempObj.gameObject, 0.2f);
                }

            }
            else
            {
                if (BulletHole)
                {
                    var tempObj = (Transform)Instantiate(BulletHole, hit.point, rotation);
                    // Parenting to the hit transform keeps the mark attached if that object moves.
                    tempObj.parent = hit.transform;
                    Destroy(tempObj.gameObject, 50f);
                }

                //Particule Balle
                if (BulletHoleParticle)
                {
                    var tempObj = (Transform)Instantiate(BulletHoleParticle, hit.point, rotation);
                    tempObj.parent = hit.transform;
                    Destroy(tempObj.gameObject, 0.2f);
                }
            }

            if (IsControled)
            {
                if (hit.transform.parent != null && hit.transform.parent)
                {
                    if (hit.transform.parent.tag.Contains("PlayerNetwork")
                        || hit.transform.parent.tag.Contains("WorldObjectNetwork"))
                    {
                        hitTransformName = hit.transform.parent.name;
                    }
                }
            }
            Debug.DrawLine(from, hit.point, Color.green, 10f);
        }
        else
        {
            Debug.DrawLine(from, Vector3.MoveTowards(from, from + direction * Weapon.Range, Weapon.Range), Color.red, 10f);
        }

        if (IsControled)
        {
            // Spends one round from the slot before telling the network, and passes origin and
            // direction so receivers can replay the same raycast.
            PlayerInventory.Inventory[SlotId].Option1--;
            PacketsManager.SendFireGun(from, direction, hitTransformName);
        }

        if (BulleTransform != null)
        {
            var tempObj = (Transform)Instantiate(BulleTransform, from, SpawnPointTransform.rotation);
            // A visual projectile: it gets a force of 2000 along its forward and is destroyed
            // after 15 seconds, while hits are found by the raycast above.
            tempObj.rigidbody.AddForce(tempObj.transform.forward * 2000);
            Destroy(tempObj.gameObject, 15);
        }

        if (Math.Abs(Weapon.Recoil) > 0)
        {
            float recoil = Weapon.Recoil;
            // Aiming cuts recoil by 30%: a Recoil of 2 becomes 1.4, so each Euler axis gets a
            // random kick in [-1.4, 1.4], which Update then eases away.
            if (Weapon.CanAim && (IsControled ? Input.GetButton("Fire2") : Fire2Input))
            {
                recoil = (float)(recoil * 0.7);
            }

            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x + UnityEngine.Random.Range(-recoil, recoil)
                                                            , transform.localEulerAngles.y + UnityEngine.Random.Range(-recoil, recoil)
                                                            , transform.localEulerAngles.z + UnityEngine.Random.Range(-recoil, recoil));
        }

        // Restarted after every shot that gets this far, so RateOfFire sets the shortest gap
        // between controlled shots.
        _rateOfFireTimer = new Timer(Weapon.RateOfFire);
    }

    public void Reload()
    {
        if (Weapon.Melee) return;
        if (!_reloadTimer.IsReady)
        {
            return;
        }

        if (IsControled)
        {
            // A controlled reload needs at least one item of Weapon.AmmoItemId and a magazine
            // below MagazineSize; only then is the reload sent to the network.
            if (PlayerInventory.InventoryItemsCountById(Weapon.AmmoItemId) <= 0 || PlayerInventory.Inventory[SlotId].Option1 >= Weapon.MagazineSize)
            {
                return;
            }
            PacketsManager.SendReloadGun();
        }

        if (!String.IsNullOrEmpty(ReloadAnimationName))
        {
            animation.CrossFade(ReloadAnimationName, 0.2f);
        }

        if (ReloadAudioClip != null && audio != null)
        {
            audio.PlayOneShot(ReloadAudioClip);
        }

        // Until ReloadTime passes, this blocks further reloads, aiming and controlled firing.
        _reloadTimer = new Timer(Weapon.ReloadTime);
    }

    /// <summary>
    /// Sets the aim flag that a non-controlled arm uses instead of the Fire2 button.
    /// </summary>
    private void ChangeInputFire2(bool fire2Input)
    {
        Fire2Input = fire2Input;
    }
}
