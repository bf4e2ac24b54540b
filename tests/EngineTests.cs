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
            Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + " but was " + actual);
        }

        // Job 1: the global shim of 001 forwards to VRC.Core.ExtensionMethods.
        [Fact]
        public void LegacyShimForwardsToCoreExtensionMethods()
        {
            GameObject avatar = new GameObject("Avatar");
            GameObject armature = new GameObject("Armature");
            GameObject hips = new GameObject("Hips");
            armature.transform.SetParent(avatar.transform);
            hips.transform.SetParent(armature.transform);

            Assert.Equal("Avatar/Armature/Hips", hips.transform.GetHierarchyPath());
            Assert.Equal("Armature/Hips", hips.transform.GetHierarchyPath(armature.transform));
            Assert.Equal("Armature/Hips", hips.transform.GetShortHierarchyPath());
            Assert.Equal("Hips", hips.transform.GetShortHierarchyPath(armature.transform));
            // A transform that is not an ancestor does not cut the path.
            Assert.Equal("Avatar/Armature/Hips", hips.transform.GetHierarchyPath(new GameObject("Other").transform));

            hips.transform.localPosition = new Vector3(1f, 2f, 3f);
            hips.transform.localRotation = Quaternion.Euler(10f, 20f, 30f);
            hips.transform.localScale = new Vector3(2f, 2f, 2f);
            hips.transform.Reset();
            Near(Vector3.zero, hips.transform.localPosition);
            Assert.True(hips.transform.localRotation == Quaternion.identity);
            Near(Vector3.one, hips.transform.localScale);

            AudioSource added = hips.GetOrAddComponent<AudioSource>();
            Assert.NotNull(added);
            Assert.Same(added, hips.GetOrAddComponent<AudioSource>());
            Assert.Single(hips.GetComponents<AudioSource>());

            Type type = typeof(Dictionary<string, List<int>>);
            Assert.Equal("Dictionary<String, List<Int32>>", type.GetFriendlyGenericTypeName());
            Assert.Equal("System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<System.Int32>>", type.GetFriendlyGenericTypeName(true));
            Assert.Equal("Int32", typeof(int).GetFriendlyGenericTypeName());
        }

        // Job 2: every SDK3 component goes on a game object; RequireComponent and DisallowMultipleComponent hold.
        [Fact]
        public void Sdk3ComponentsAddThroughAddComponent()
        {
            Type[] components = typeof(VRCStation).Assembly.GetTypes().Where(t => t.Namespace == "VRC.SDK3.Components" && t.IsPublic).ToArray();
            Assert.Equal(22, components.Length);
            foreach (Type type in components.Where(t => !t.IsAbstract))
            {
                Assert.Equal("VRC.SDKBase", type.BaseType.Namespace);
                Assert.IsType(type, new GameObject(type.Name).AddComponent(type));
            }
            Assert.Null(new GameObject("interactable").AddComponent(typeof(VRCInteractable)));

            foreach (Type needsAudio in new[] { typeof(VRCSpatialAudioSource), typeof(VRCDestructibleStandard), typeof(VRCVideoSpeaker) })
            {
                GameObject go = new GameObject(needsAudio.Name);
                go.AddComponent(needsAudio);
                Assert.Single(go.GetComponents<AudioSource>());
            }

            foreach (Type single in new[] { typeof(VRCPlayerAudioOverride), typeof(VRCSpatialAudioSource) })
            {
                GameObject go = new GameObject(single.Name);
                Assert.NotNull(go.AddComponent(single));
                Assert.Null(go.AddComponent(single));
                Assert.Single(go.GetComponents(single));
            }

            string[] stationEvents = typeof(VRCStation).GetFields().Select(f => f.Name).ToArray();
            Assert.Equal(new[] { "OnRemotePlayerEnterStation", "OnLocalPlayerEnterStation", "OnRemotePlayerExitStation", "OnLocalPlayerExitStation" }, stationEvents);
        }

        // The constraint runtime rests on world and local poses agreeing through the hierarchy.
        [Fact]
        public void TransformHierarchyKeepsWorldAndLocalConsistent()
        {
            Near(Vector3.right, Quaternion.AngleAxis(90f, Vector3.up) * Vector3.forward);
            Quaternion euler = Quaternion.Euler(30f, 40f, 50f);
            Assert.True(euler == Quaternion.Euler(0f, 40f, 0f) * Quaternion.Euler(30f, 0f, 0f) * Quaternion.Euler(0f, 0f, 50f));
            Near(new Vector3(30f, 40f, 50f), euler.eulerAngles);
            Near(new Vector3(330f, 200f, 10f), Quaternion.Euler(-30f, 200f, 370f).eulerAngles);
            Quaternion look = Quaternion.LookRotation(new Vector3(1f, 2f, 3f), Vector3.up);
            Near(new Vector3(1f, 2f, 3f).normalized, look * Vector3.forward);

            Transform root = new GameObject("root").transform;
            Transform child = new GameObject("child").transform;
            root.position = new Vector3(1f, 2f, 3f);
            root.rotation = Quaternion.Euler(0f, 90f, 0f);
            root.localScale = new Vector3(2f, 2f, 2f);
            child.SetParent(root, false);
            child.localPosition = new Vector3(0f, 0f, 1f);
            Near(new Vector3(3f, 2f, 3f), child.position);

            Transform grandchild = new GameObject("grandchild").transform;
            grandchild.position = new Vector3(5f, 5f, 5f);
            grandchild.rotation = Quaternion.Euler(10f, 20f, 30f);
            grandchild.SetParent(child);
            Near(new Vector3(5f, 5f, 5f), grandchild.position);
            Near(new Vector3(10f, 20f, 30f), grandchild.eulerAngles);
            Near(new Vector3(-1f, 1.5f, 1f), grandchild.localPosition);
            Near(Vector3.one, grandchild.lossyScale);
            Assert.Same(root, grandchild.root);

            Vector3 point = new Vector3(1f, -2f, 0.5f);
            Near(point, grandchild.InverseTransformPoint(grandchild.TransformPoint(point)));
            Near(grandchild.forward, grandchild.TransformDirection(Vector3.forward));

            root.position += new Vector3(0f, 10f, 0f);
            Near(new Vector3(5f, 15f, 5f), grandchild.position);
            Near(new Vector3(-1f, 1.5f, 1f), grandchild.localPosition);
        }
    }
}
