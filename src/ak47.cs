/*
 * Inherits all firing, reloading and aiming behaviour from ArmBase unchanged.
 */
using UnityEngine;

public class ak47 : ArmBase {

}
