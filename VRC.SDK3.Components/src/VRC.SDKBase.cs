/*
 * Declares empty MonoBehaviour types in the VRC.SDKBase namespace. Each adds nothing to
 * MonoBehaviour, so a component of one of these types does only what Unity gives every component.
 */
using UnityEngine;

namespace VRC.SDKBase {
	// The SDK base components that the SDK3 classes derive from. They hold no members of their own:
	// the SDK3 classes add the attributes and fields.
	public class VRC_AvatarDescriptor : MonoBehaviour {
	}

	public class VRC_IKFollower : MonoBehaviour {
	}

	/// <summary>
	/// This one alone is abstract, so Unity cannot add it to a GameObject directly. Only a
	/// non-abstract class derived from it can be added.
	/// </summary>
	public abstract class VRC_Interactable : MonoBehaviour {
	}

	public class VRC_MidiNoteIn : MonoBehaviour {
	}

	public class VRC_OscButtonIn : MonoBehaviour {
	}

	public class VRC_PlayerAudioOverride : MonoBehaviour {
	}

	public class VRC_SpatialAudioSource : MonoBehaviour {
	}

	public class VRC_DestructibleStandard : MonoBehaviour {
	}

	public class VRC_VisualDamage : MonoBehaviour {
	}

	public class VRC_AvatarPedestal : MonoBehaviour {
	}

	public class VRC_Pickup : MonoBehaviour {
	}

	public class VRC_PortalMarker : MonoBehaviour {
	}

	public class VRC_PropController : MonoBehaviour {
	}

	public class VRC_SyncVideoPlayer : MonoBehaviour {
	}

	public class VRC_SyncVideoStream : MonoBehaviour {
	}

	public class VRC_VideoScreen : MonoBehaviour {
	}

	public class VRC_VideoSpeaker : MonoBehaviour {
	}

	public class VRC_MetadataListener : MonoBehaviour {
	}

	public class VRC_MirrorReflection : MonoBehaviour {
	}

	public class VRC_SceneDescriptor : MonoBehaviour {
	}

	public class VRCStation : MonoBehaviour {
	}

	public class VRC_UiShape : MonoBehaviour {
	}
}
