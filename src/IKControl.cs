/*
 * Blends the Animator's left-hand IK toward IKRoot while AttackTarget is set, easing the IK weight
 * in and out over about one second instead of snapping. Weight persists between frames, changes
 * only in OnAnimatorIK, and ResetWeight drops it to zero at once. With ikActive off, the hand and
 * look-at weights are forced to zero, but Weight itself keeps its value.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class IKControl: MonoBehaviour
{

    protected Animator animator;

    public bool ikActive = false;

    private Vector3 ik;
    public Transform AttackTarget = null;
    public Transform IKRoot = null;
    public Transform IKfix = null;
    /// <summary>
    /// This is the current IK blend, held between 0 and 1 by the clamps below.
    /// </summary>
    private float Weight = 0f;




    void Start()
    {

        animator = GetComponent<Animator>();
    }
    public void ResetWeight()
    {
        Weight = 0f;
    }
    //a callback for calculating IK
    void OnAnimatorIK()
    {
        if (animator)
        {
            // if IK is active, move the hand position toward the goal.
            if (ikActive)
            {

                if (AttackTarget != null)
                {
                    if (Weight < 1f)
                    {
                        // Rising by deltaTime, the weight reaches 1 after one second; at 50 fps
                        // that is 50 steps of 0.02.
                        Weight += Time.deltaTime;
                        if (Weight > 1f)
                        {
                            Weight = 1f;
                        }
                    }
                    animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, Weight);
                    // The goal is IKRoot's position; AttackTarget only decides whether to blend in
                    // or out.
                    animator.SetIKPosition(AvatarIKGoal.LeftHand, IKRoot.position);

                }
                else
                {

                    // While fading out, both hands share the same decaying weight for position and
                    // rotation.
                    if (Weight > 0f)
                    {
                        Weight -= Time.deltaTime;
                        if (Weight < 0f)
                        {
                            Weight = 0f;
                        }
                    }

                    animator.SetIKPositionWeight(AvatarIKGoal.RightHand, Weight);
                    animator.SetIKRotationWeight(AvatarIKGoal.RightHand, Weight);

                    animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, Weight);
                    animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, Weight);
                }

            }

            //if the IK is not active, set the position and rotation of the hand and head back to the original position
            else
            {
                animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0);
                animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0);

                animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0);
                animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0);


                animator.SetLookAtWeight(0);
            }
        }
    }

}
