/*
 * Exercises engine-side helpers without any server. Transform and type extension methods are
 * reached through the global shim, and SDK3 components are added to game objects. The component
 * tests check that required and single-instance attributes are enforced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VRC.SDK3.Components;
using Xunit;

namespace Security.Tests
{
    public class EngineTests
    {
        private static void Near(Vector3 expected, Vector3 actual)
        {
            // Passes when the two vectors are less than 1e-4 apart, and prints both vectors on
            // failure.
            Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + " but was " + actual);
        }

        // The global shim forwards to VRC.Core.ExtensionMethods.
        [Fact]
        public void LegacyShimForwardsToCoreExtensionMethods()
        {
            GameObject avatar = new GameObject("Avatar");
            GameObject armature = new GameObject("Armature");
            GameObject hips = new GameObject("Hips");
            // The parents are created at the origin, so keeping world position adds no local
            // offset.
            armature.transform.SetParent(avatar.transform, true);
            hips.transform.SetParent(armature.transform, true);

            // With no argument the path runs from the root. Given an ancestor, the path starts at
            // that ancestor's name. The short forms drop the first segment.
            Assert.Equal("Avatar/Armature/Hips", hips.transform.GetHierarchyPath());
            Assert.Equal("Armature/Hips", hips.transform.GetHierarchyPath(armature.transform));
            Assert.Equal("Armature/Hips", hips.transform.GetShortHierarchyPath());
            Assert.Equal("Hips", hips.transform.GetShortHierarchyPath(armature.transform));
            // A transform that is not an ancestor does not cut the path.
            Assert.Equal("Avatar/Armature/Hips", hips.transform.GetHierarchyPath(new GameObject("Other").transform));

            hips.transform.localPosition = new Vector3(1f, 2f, 3f);
            hips.transform.localRotation = Quaternion.Euler(10f, 20f, 30f);
            hips.transform.localScale = new Vector3(2f, 2f, 2f);
            // Reset returns local position to zero, rotation to identity and scale to one.
            hips.transform.Reset();
            Near(Vector3.zero, hips.transform.localPosition);
            Assert.Equal(Quaternion.identity, hips.transform.localRotation);
            Near(Vector3.one, hips.transform.localScale);

            AudioSource added = hips.GetOrAddComponent<AudioSource>();
            Assert.NotNull(added);
            // A second call returns the existing component instead of adding another.
            Assert.Same(added, hips.GetOrAddComponent<AudioSource>());
            Assert.Single(hips.GetComponents<AudioSource>());

            Type type = typeof(Dictionary<string, List<int>>);
            // Short type names are used by default; passing true gives namespace-qualified names
            // throughout the argument list.
            Assert.Equal("Dictionary<String, List<Int32>>", type.GetFriendlyGenericTypeName());
            Assert.Equal("System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<System.Int32>>", type.GetFriendlyGenericTypeName(true));
            Assert.Equal("Int32", typeof(int).GetFriendlyGenericTypeName());
            // A nested type shows its declaring type's arguments there, not on its own name.
            Assert.Equal("Dictionary<String, Int32>.KeyCollection", typeof(Dictionary<string, int>.KeyCollection).GetFriendlyGenericTypeName());
        }

        // Every SDK3 component goes on a game object; RequireComponent and DisallowMultipleComponent hold.
        [Fact]
        public void Sdk3ComponentsAddThroughAddComponent()
        {
            // Twenty-two public types live in VRC.SDK3.Components. Only the concrete ones are
            // added, and each must derive directly from a type in VRC.SDKBase.
            Type[] components = typeof(VRCStation).Assembly.GetTypes().Where(t => t.Namespace == "VRC.SDK3.Components" && t.IsPublic).ToArray();
            Assert.Equal(22, components.Length);
            foreach (Type type in components.Where(t => !t.IsAbstract))
            {
                Assert.Equal("VRC.SDKBase", type.BaseType.Namespace);
                Assert.IsType(type, new GameObject(type.Name).AddComponent(type));
            }
            // Adding VRCInteractable yields null instead of a component.
            Assert.Null(new GameObject("interactable").AddComponent(typeof(VRCInteractable)));

            foreach (Type needsAudio in new[] { typeof(VRCSpatialAudioSource), typeof(VRCDestructibleStandard), typeof(VRCVideoSpeaker) })
            {
                GameObject go = new GameObject(needsAudio.Name);
                go.AddComponent(needsAudio);
                // Exactly one AudioSource must be present after adding, so the requirement adds
                // one and does not duplicate it.
                Assert.Single(go.GetComponents<AudioSource>());
            }

            foreach (Type single in new[] { typeof(VRCPlayerAudioOverride), typeof(VRCSpatialAudioSource) })
            {
                GameObject go = new GameObject(single.Name);
                Assert.NotNull(go.AddComponent(single));
                // A second add on the same object returns null and leaves one instance.
                Assert.Null(go.AddComponent(single));
                Assert.Single(go.GetComponents(single));
            }

            string[] stationEvents = typeof(VRCStation).GetFields().Select(f => f.Name).ToArray();
            // The four public fields are compared in order, not as a set.
            Assert.Equal(new[] { "OnRemotePlayerEnterStation", "OnLocalPlayerEnterStation", "OnRemotePlayerExitStation", "OnLocalPlayerExitStation" }, stationEvents);
        }
    }
}
