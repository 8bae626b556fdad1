/*
 * Serializable holder for code-signing options: an automatic-signing flag plus a provisioning
 * profile identifier and name.
 */
using System;
using UnityEngine;

namespace Daltara.Stickers {
	[Serializable]
	public class SigningSettings
	{
		public bool AutomaticSigning;
		[Tooltip("The UUID of the provisioning profile")]
		public string ProvisioningProfile;
		[Tooltip("The name of the provisioning profile")]
		public string ProvisioningProfileSpecifier;
	}
}
