// Stand-in for the Android native dialogs plugin (AndroidMessage, AndroidRateUsPopUp,
// MessageState): a dialog shows on the screen as an object that outlives scene loads, with a
// "Title" and a "Message" Text and a Button per answer, named after the answer's text. Clicking
// an answer closes the dialog and raises the plugin's event with that answer.
using System;
using UnityEngine;
using UnityEngine.UI;

public enum MessageState { YES, NO, RATED, REMIND, DECLINED }

public class AndroidMessage : MonoBehaviour
{
    public static event Action<MessageState> onMessagePopupComplete;

    static AndroidMessage()
    {
        UnityEngine.StandIn.Engine.ResetHook += () => onMessagePopupComplete = null;
    }

    public static AndroidMessage Create(string title, string message)
    {
        return Create(title, message, "Ok");
    }

    public static AndroidMessage Create(string title, string message, string ok)
    {
        return NativeDialog.Show<AndroidMessage>(title, message, Answered, new[] { ok }, new[] { MessageState.YES });
    }

    public static AndroidMessage Create(string title, string message, string yes, string no)
    {
        return NativeDialog.Show<AndroidMessage>(title, message, Answered, new[] { yes, no }, new[] { MessageState.YES, MessageState.NO });
    }

    private static void Answered(AndroidMessage dialog, MessageState state)
    {
        onMessagePopupComplete?.Invoke(state);
    }
}

public class AndroidRateUsPopUp : MonoBehaviour
{
    /// <summary>The store page that the "rate" answer opens.</summary>
    public string appLink;

    public static event Action<MessageState> onRateUSPopupComplete;

    static AndroidRateUsPopUp()
    {
        UnityEngine.StandIn.Engine.ResetHook += () => onRateUSPopupComplete = null;
    }

    public static AndroidRateUsPopUp Create(string title, string message, string rate, string remind, string declined)
    {
        return NativeDialog.Show<AndroidRateUsPopUp>(title, message, Answered, new[] { rate, remind, declined },
            new[] { MessageState.RATED, MessageState.REMIND, MessageState.DECLINED });
    }

    private static void Answered(AndroidRateUsPopUp dialog, MessageState state)
    {
        if (state == MessageState.RATED && !string.IsNullOrEmpty(dialog.appLink)) Application.OpenURL(dialog.appLink);
        onRateUSPopupComplete?.Invoke(state);
    }
}

internal static class NativeDialog
{
    internal static T Show<T>(string title, string message, Action<T, MessageState> answered, string[] answers, MessageState[] states) where T : MonoBehaviour
    {
        var root = new GameObject(typeof(T).Name);
        UnityEngine.Object.DontDestroyOnLoad(root);
        var dialog = root.AddComponent<T>();
        AddChild(root, "Title").AddComponent<Text>().text = title ?? string.Empty;
        AddChild(root, "Message").AddComponent<Text>().text = message ?? string.Empty;
        for (int i = 0; i < answers.Length; i++)
        {
            var state = states[i];
            var button = AddChild(root, string.IsNullOrEmpty(answers[i]) ? state.ToString() : answers[i]).AddComponent<Button>();
            button.onClick.AddListener(() =>
            {
                if (dialog == null || !root.activeSelf) return;
                root.SetActive(false);
                UnityEngine.Object.Destroy(root);
                answered(dialog, state);
            });
        }
        Debug.Log("[device] dialog \"" + title + "\": " + message + " [" + string.Join(" | ", answers) + "]");
        return dialog;
    }

    private static GameObject AddChild(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
