/*
 * Holds serializable signing options: an automatic-signing flag and two provisioning-profile
 * strings.
 */
using System;

namespace Daltara.Stickers
{
    [Serializable]
    public class SigningSettings
    {
        public bool AutomaticSigning;
        public string ProvisioningProfile;
        public string ProvisioningProfileSpecifier;
    }
}
