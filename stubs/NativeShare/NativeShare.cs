// Stand-in for the NativeShare plugin: the share sheet is not shown; each share is recorded with
// its files, subject and text.
using System.Collections.Generic;
using UnityEngine;

public class NativeShare
{
    /// <summary>Every share the code made, oldest first.</summary>
    public static readonly List<NativeShare> Shared = new List<NativeShare>();

    private readonly List<string> _files = new List<string>();

    static NativeShare()
    {
        UnityEngine.StandIn.Engine.ResetHook += () => Shared.Clear();
    }

    public IList<string> Files { get { return _files; } }
    public string Subject { get; private set; } = string.Empty;
    public string Text { get; private set; } = string.Empty;

    public NativeShare AddFile(string filePath)
    {
        if (!string.IsNullOrEmpty(filePath)) _files.Add(filePath);
        return this;
    }

    public NativeShare SetSubject(string subject)
    {
        Subject = subject ?? string.Empty;
        return this;
    }

    public NativeShare SetText(string text)
    {
        Text = text ?? string.Empty;
        return this;
    }

    public void Share()
    {
        Shared.Add(this);
        Debug.Log("[device] share \"" + Subject + "\" " + Text + (_files.Count > 0 ? " (" + string.Join(", ", _files) + ")" : string.Empty));
    }
}
