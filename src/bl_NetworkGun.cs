using UnityEngine;

/// <summary>
/// The model of a weapon that other players see in a character's hands (the network copy of a
/// bl_Gun); it takes the kind of the gun it shows.
/// </summary>
public class bl_NetworkGun : MonoBehaviour
{
    public bl_Gun.weaponType typeOfGun = bl_Gun.weaponType.Machinegun;

    public void SetGun(bl_Gun gun)
    {
        typeOfGun = gun.typeOfGun;
    }

    public bool Is(bl_Gun.weaponType type)
    {
        return typeOfGun == type;
    }
}
