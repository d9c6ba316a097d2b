/*
 * When a collider tagged TagEnter enters this trigger, calls Message by name on TargetSendMessage
 * if one is set, then destroys this GameObject if destroy is ticked.
 */
using UnityEngine;

public class TriggerEnter : MonoBehaviour
{
    public GameObject TargetSendMessage;
    public string Message;

    public string TagEnter = "Player";

    public bool destroy;

    void OnTriggerEnter(Collider _ColliderOther)
    {
        if (_ColliderOther.tag == TagEnter)
        {
            if (TargetSendMessage)
            {
                TargetSendMessage.SendMessage(Message);
            }

            if (destroy)
            {
                Destroy(this.gameObject);
            }
        }
    }
}
