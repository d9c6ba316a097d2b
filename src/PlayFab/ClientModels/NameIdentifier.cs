/*
 * Serializable pair of a name and an ID string, as public fields.
 */
using System;

namespace PlayFab.ClientModels
{
    [Serializable]
    public class NameIdentifier
    {
        public string Name;
        public String Id;
    }
}
