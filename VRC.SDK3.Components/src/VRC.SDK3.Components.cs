/*
 * Declares the concrete Unity component types of this namespace, each deriving from a VRC.SDKBase
 * base class and adding no behaviour except VRCStation's four string fields. Unity attributes on
 * some classes enforce editor-time rules, such as a required AudioSource or at most one instance
 * per GameObject.
 */
using UnityEngine;
using VRC.SDKBase;

namespace VRC.SDK3.Components {
	public class VRCAvatarDescriptor : VRC.SDKBase.VRC_AvatarDescriptor {
	}

	public class VRCIKFollower : VRC.SDKBase.VRC_IKFollower {
	}

	/// <summary>
	/// Being abstract, this class cannot be attached to a GameObject directly; only concrete
	/// subclasses can.
	/// </summary>
	public abstract class VRCInteractable : VRC.SDKBase.VRC_Interactable {
	}

	public class VRCMidiNoteIn : VRC.SDKBase.VRC_MidiNoteIn {
	}

	public class VRCOscButtonIn : VRC.SDKBase.VRC_OscButtonIn {
	}

	/// <summary>
	/// ExecuteInEditMode makes Unity run this component's lifecycle callbacks in the editor as well
	/// as in play mode.
	/// </summary>
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	public class VRCPlayerAudioOverride : VRC.SDKBase.VRC_PlayerAudioOverride {
	}

	/// <summary>
	/// RequireComponent makes Unity add an AudioSource with this component and block removing that
	/// AudioSource while this remains.
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(AudioSource))]
	[DisallowMultipleComponent]
	public class VRCSpatialAudioSource : VRC.SDKBase.VRC_SpatialAudioSource {
	}

	[RequireComponent(typeof(AudioSource))]
	public class VRCDestructibleStandard : VRC.SDKBase.VRC_DestructibleStandard {
	}

	public class VRCVisualDamage : VRC.SDKBase.VRC_VisualDamage {
	}
	public class VRCAvatarPedestal : VRC.SDKBase.VRC_AvatarPedestal {
	}

	public class VRCPickup : VRC.SDKBase.VRC_Pickup {
	}
	public class VRCPortalMarker : VRC.SDKBase.VRC_PortalMarker {
	}
	public class VRCPropController : VRC.SDKBase.VRC_PropController {
	}
	public class VRCSyncVideoPlayer : VRC.SDKBase.VRC_SyncVideoPlayer {
	}
	public class VRCSyncVideoStream : VRC.SDKBase.VRC_SyncVideoStream {
	}
	public class VRCVideoScreen : VRC.SDKBase.VRC_VideoScreen {
	}

	[RequireComponent(typeof(AudioSource))]
	public class VRCVideoSpeaker : VRC.SDKBase.VRC_VideoSpeaker {
	}

	public class VRCMetadataListener : VRC.SDKBase.VRC_MetadataListener {
	}

	[ExecuteInEditMode]
	public class VRCMirrorReflection : VRC.SDKBase.VRC_MirrorReflection {
	}
	public class VRCSceneDescriptor : VRC.SDKBase.VRC_SceneDescriptor {
	}
	/// <summary>
	/// The four public string fields are serialized by Unity and editable in the inspector.
	/// </summary>
	public class VRCStation : VRC.SDKBase.VRCStation {
		public string OnRemotePlayerEnterStation;
		public string OnLocalPlayerEnterStation;
		public string OnRemotePlayerExitStation;
		public string OnLocalPlayerExitStation;
	}

	public class VRCUiShape : VRC.SDKBase.VRC_UiShape {
	}
}
