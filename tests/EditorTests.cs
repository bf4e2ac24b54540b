/*
 * Drives Unity editor inspectors through EditorHost.Draw and GUIHost. GUIHost logs each drawn
 * control as a text line and applies queued clicks and values during the next draw. Each test
 * clears that global log and queue first.
 */
using System.Linq;
using UnityEditor;
using UnityEngine;
using VRC.Core;
using VRC.Core.Editor;
using VRC.SDK3.Dynamics.Constraint.Components;
using Xunit;

namespace Security.Tests
{
    // The editor stand-in's GUI log, input queue and Physics matrix are global: tests using them share one collection.
    [Collection("Unity editor")]
    public class EditorTests
    {
        /// <summary>
        /// Clears both the log and the input queue so earlier draws or unused input cannot affect
        /// the assertions.
        /// </summary>
        private static void StartHost()
        {
            GUIHost.ClearLog();
            GUIHost.ClearInput();
        }

        // The project settings inspector draws the asset's fields and its button fills the collision array.
        [Fact]
        public void UpdateCollisionArrayButtonCopiesThePhysicsLayerMatrix()
        {
            StartHost();
            // Layer pairs 3–5 and 0–31 are set to ignore each other; the finally block undoes this
            // so later tests see the default matrix.
            Physics.IgnoreLayerCollision(3, 5, true);
            Physics.IgnoreLayerCollision(0, 31, true);
            try
            {
                VRCProjectSettings settings = ScriptableObject.CreateInstance<VRCProjectSettings>();
                Editor editor = Editor.CreateEditor(settings);
                Assert.IsType<VRCProjectSettingsEditor>(editor);

                EditorHost.Draw(editor);
                // Before the button is clicked, the asset holds zero layers and an empty collision
                // array.
                Assert.Contains("Int \"Num Layers\" = 0", GUIHost.Log);
                Assert.Contains("Array(0) \"Layer Collision Arr\" = false", GUIHost.Log);
                Assert.Contains("Toggle \"Queries Hit Triggers\" = false", GUIHost.Log);
                Assert.Equal("Button \"Update Collision Array\" = false", GUIHost.Log.Last());

                // The click is only queued, so a second Draw is needed for the button to act.
                GUIHost.Click("Update Collision Array");
                EditorHost.Draw(editor);

                bool[] array = settings.layerCollisionArr;
                // Thirty-two layers give 32 × 32 = 1024 entries, indexed a * 32 + b.
                Assert.Equal(32 * 32, array.Length);
                for (int a = 0; a < 32; a++)
                {
                    for (int b = 0; b < 32; b++)
                    {
                        // Ignoring is symmetric, so both orders of each pair read false; for
                        // example, index 3 * 32 + 5 = 101 is false and index 0 * 32 + 0 = 0 is
                        // true.
                        bool ignored = (a == 3 && b == 5) || (a == 5 && b == 3) || (a == 0 && b == 31) || (a == 31 && b == 0);
                        Assert.True(array[a * 32 + b] == !ignored, "layers " + a + " and " + b);
                    }
                }
            }
            finally
            {
                Physics.IgnoreLayerCollision(3, 5, false);
                Physics.IgnoreLayerCollision(0, 31, false);
            }
        }

        // A field in a disabled group (at-rest values while the constraint is locked) takes no input; once enabled it does.
        [Fact]
        public void ADisabledFieldTakesNoInput()
        {
            StartHost();
            VRCRotationConstraint constraint = new GameObject("Rotated").AddComponent<VRCRotationConstraint>();
            Editor editor = Editor.CreateEditor(constraint);
            // This is the value queued for the field in both rounds below.
            Vector3 atRest = new Vector3(0f, 90f, 0f);

            GUIHost.Click("Constraint Settings");
            GUIHost.Click("Lock");
            // Inputs apply in queue order during one Draw: Lock is already on when the field is
            // reached, so the value is dropped.
            GUIHost.SetValue("Rotation At Rest", atRest);
            EditorHost.Draw(editor);
            Assert.True(constraint.Locked);
            Assert.Equal(Vector3.zero, constraint.RotationAtRest);
            // The two leading spaces in the log line mark the field's nesting under the foldout.
            Assert.Contains("  Vector3 \"Rotation At Rest\" = (0, 0, 0) [disabled, input ignored]", GUIHost.Log);

            // A second Lock click turns locking off, so the same queued value now lands.
            GUIHost.Click("Lock");
            GUIHost.SetValue("Rotation At Rest", atRest);
            EditorHost.Draw(editor);
            Assert.False(constraint.Locked);
            Assert.Equal(atRest, constraint.RotationAtRest);
        }
    }
}
