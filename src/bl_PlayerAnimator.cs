using UnityEngine;

/// <summary>
/// Feeds a character's Animator (on the model under this object) from the state that the player,
/// bot or network sync sets here: movement velocity, ground contact, jump type, weapon readiness,
/// hit effect, and the aim target for the arms' IK.
/// </summary>
public class bl_PlayerAnimator : MonoBehaviour
{
    /// <summary>World-space movement velocity.</summary>
    public Vector3 velocity = Vector3.zero;
    public bool Grounded = true;
    /// <summary>Kind of jump a deadite plays (0 short, 3 long, as the AI sets it).</summary>
    public int JumpType;
    public bool IsDeadite;
    /// <summary>Hit effect being played (0 none).</summary>
    public int effect;
    public bool fire;
    public bool readyAttack;
    /// <summary>Aim target followed by the arms' IK; when none, target is the aim point.</summary>
    [System.NonSerialized] public Transform mTarget;
    public Vector3 target;
    /// <summary>Off while the character is out of view: the parameters are then not updated.</summary>
    public bool m_Update = true;

    private Animator _anim;
    private IKControl _ik;

    public Animator Anim
    {
        get
        {
            if (_anim == null)
            {
                _anim = GetComponentInChildren<Animator>(true);
            }
            return _anim;
        }
    }

    void Update()
    {
        if (mTarget != null)
        {
            target = mTarget.position;
        }
        if (!m_Update || Anim == null)
        {
            return;
        }
        Vector3 local = transform.InverseTransformDirection(velocity);
        Anim.SetFloat("VelocityX", local.x);
        Anim.SetFloat("VelocityY", local.z);
        Anim.SetFloat("Speed", new Vector3(velocity.x, 0f, velocity.z).magnitude);
        Anim.SetBool("Grounded", Grounded);
        Anim.SetInteger("JumpType", JumpType);
        Anim.SetInteger("Effect", effect);
        Anim.SetBool("Fire", fire);
        Anim.SetBool("ReadyAttack", readyAttack);
        Anim.SetBool("IsDeadite", IsDeadite);

        if (_ik == null)
        {
            _ik = Anim.GetComponent<IKControl>();
        }
        if (_ik != null)
        {
            _ik.AttackTarget = mTarget;
        }
    }
}
