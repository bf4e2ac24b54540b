/*
 * Exercises the constraint inspectors through Editor.CreateEditor and the GUIHost/EditorHost input
 * and log, then checks the pose each constraint kind solves in
 * VRCAvatarDynamicsScheduler.UpdateConstraints. Every test calls Start first, because the GUI log,
 * the input queue and the constraint manager are global. Scene objects are built with Place and
 * Constrain. Controls are driven by label through GUIHost.Click and SetValue, and a following Draw
 * applies the queued input. The log written by that Draw is what Labels and the Assert.Contains
 * checks read, and Near compares poses within a tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEngine;
using VRC.Dynamics;
using VRC.SDK3.Dynamics.Constraint.Components;
using Xunit;
using Object = UnityEngine.Object;

namespace Security.Tests
{
    // The constraint inspectors as a user works them (through Editor.CreateEditor and the host's input), and the solve
    // of each kind. The GUI log and input queue and the constraint manager are global: one collection with the other
    // editor tests.
    [Collection("Unity editor")]
    public class ConstraintTests
    {
        /// <summary>
        /// A short name for the zero vector, used for positions and for the source offsets.
        /// </summary>
        private static readonly Vector3 Zero = Vector3.zero;

        /// <summary>
        /// Clears the GUI log and the queued input left by an earlier test and turns edit-mode
        /// constraint jobs on. It then raises the load hooks, which start the constraint manager,
        /// so UpdateConstraints moves targets.
        /// </summary>
        private static void Start()
        {
            GUIHost.ClearLog();
            GUIHost.ClearInput();
            VRCConstraintManager.CanExecuteConstraintJobsInEditMode = true;
            EditorHost.RaiseInitializeOnLoadMethods();
        }

        /// <summary>
        /// The parent is set with worldPositionStays false and the world position is set
        /// afterwards, so the given position is always in world space. For example, Target at Zero
        /// under a parent at (10,0,0) has localPosition (-10,0,0).
        /// </summary>
        private static Transform Place(string name, Vector3 position, Transform parent = null)
        {
            Transform transform = new GameObject(name).transform;
            transform.SetParent(parent, false);
            transform.position = position;
            return transform;
        }

        /// <summary>
        /// Each source is added with weight 1 and zero parent offsets; with no sources given the
        /// constraint starts with an empty list.
        /// </summary>
        private static T Constrain<T>(Transform target, params Transform[] sources) where T : VRCConstraintBase
        {
            T constraint = target.gameObject.AddComponent<T>();
            foreach (Transform source in sources)
            {
                constraint.Sources.Add(new VRCConstraintSource(source, 1f, Zero, Zero));
            }
            return constraint;
        }

        /// <summary>
        /// Active and Locked together make UpdateConstraints move the target to the solved pose
        /// instead of baking the current pose back into the offsets.
        /// </summary>
        private static void Lock(VRCConstraintBase constraint)
        {
            constraint.IsActive = true;
            constraint.Locked = true;
        }

        /// <summary>
        /// The entry is read, changed and stored back through the indexer, so the list holds the
        /// new weight.
        /// </summary>
        private static void SetWeight(VRCConstraintBase constraint, int index, float weight)
        {
            VRCConstraintSource source = constraint.Sources[index];
            source.Weight = weight;
            constraint.Sources[index] = source;
        }

        /// <summary>
        /// The log is cleared first, so after this call GUIHost.Log holds only this one pass.
        /// </summary>
        private static void Draw(Editor editor)
        {
            GUIHost.ClearLog();
            EditorHost.Draw(editor);
        }

        /// <summary>Opens the inspector with Constraint Settings, Sources and Advanced Settings unfolded.</summary>
        private static Editor Open(params Object[] targets)
        {
            Editor editor = Editor.CreateEditor(targets);
            Draw(editor);
            GUIHost.Click("Constraint Settings");
            GUIHost.Click("Advanced Settings");
            // The Sources foldout can already be open, and clicking it would close it again, so it
            // is clicked only when the log shows it closed.
            if (GUIHost.Log.Contains("FoldoutHeader \"Sources\" = false"))
            {
                GUIHost.Click("Sources");
            }
            // The clicks above are applied by the next pass; this draw takes them in and leaves
            // the unfolded layout in the log.
            Draw(editor);
            return editor;
        }

        /// <summary>
        /// The first quoted string after the control's kind is taken, with leading indentation
        /// allowed: "  Toggle \"Lock\" = true" gives Lock. Lines with no quoted label give "" and
        /// are dropped.
        /// </summary>
        private static List<string> Labels()
        {
            return GUIHost.Log.Select(line => Regex.Match(line, "^\\s*\\S+ \"(.*?)\"").Groups[1].Value)
                .Where(label => label.Length > 0).ToList();
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            // Positions match when they are less than 0.001 apart.
            Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", was " + actual);
        }

        private static void Near(Quaternion expected, Quaternion actual)
        {
            // Rotations are compared by where they send forward and up, because those two
            // directions fix a rotation; q and -q therefore count as equal.
            Near(expected * Vector3.forward, actual * Vector3.forward);
            Near(expected * Vector3.up, actual * Vector3.up);
        }

        // Each of the six inspectors draws its controls, its own between the shared ones.
        [Theory]
        [InlineData(typeof(VRCPositionConstraint), "", "Position At Rest,Position Offset,Freeze Position Axes,X,Y,Z")]
        [InlineData(typeof(VRCRotationConstraint), "", "Rotation At Rest,Rotation Offset,Freeze Rotation Axes,X,Y,Z")]
        [InlineData(typeof(VRCScaleConstraint), "", "Scale At Rest,Scale Offset,Freeze Scale Axes,X,Y,Z")]
        [InlineData(typeof(VRCParentConstraint), "", "Position At Rest,Rotation At Rest,Freeze Position Axes,X,Y,Z,Freeze Rotation Axes,X,Y,Z")]
        [InlineData(typeof(VRCAimConstraint), "Aim Vector,Up Vector,World Up Type,", "Rotation At Rest,Rotation Offset,Freeze Rotation Axes,X,Y,Z")]
        [InlineData(typeof(VRCLookAtConstraint), "Use Up Object,Roll,", "Rotation At Rest,Rotation Offset")]
        public void EachInspectorDrawsItsControls(Type kind, string early, string settings)
        {
            Start();
            VRCConstraintBase constraint = (VRCConstraintBase)Place("Target", Zero).gameObject.AddComponent(kind);
            constraint.Sources.Add(new VRCConstraintSource(Place("Source", Vector3.one), 1f, Zero, Zero));

            Open(constraint);

            // Skip(1) drops the first label of the pass. The kind's early controls (aim and
            // look-at only) come straight after Weight, and its own settings sit between Lock and
            // Sources.
            Assert.Equal("Activate,Zero,Is Active,Free edit,Weight," + early + "Constraint Settings,Lock," + settings
                         + ",Sources,Element 0 [Source],+,-,Advanced Settings,Target Transform,Solve In Local Space,Freeze To World,Rebake Offsets When Unfrozen",
                string.Join(",", Labels().Skip(1)));
        }

        // The edit-mode warning while the setting is off (constraints then wait for Play mode), and the Freeze To
        // World warning while no axis is affected, for one target or several; a look-at constraint affects every axis.
        [Fact]
        public void InspectorWarnsWhenEditModeIsOffOrFreezeAffectsNoAxis()
        {
            Start();
            Transform source = Place("Source", new Vector3(2f, 0f, 0f));
            VRCPositionConstraint constraint = Constrain<VRCPositionConstraint>(Place("Target", Zero), source);
            // ZeroConstraint snaps the target onto the source at (2,0,0), and with every axis
            // affected nothing warns.
            constraint.ZeroConstraint();
            Editor editor = Open(constraint);
            Assert.DoesNotContain(GUIHost.Log, line => line.StartsWith("HelpBox"));

            VRCConstraintManager.CanExecuteConstraintJobsInEditMode = false;
            Draw(editor);
            // With the setting off, the edit-mode help box is the second line of the pass.
            Assert.StartsWith("HelpBox \"\"Execute WeldaRia Constraints in Edit Mode\" is disabled in the SDK Control Panel.", GUIHost.Log[1]);
            source.position = new Vector3(5f, 0f, 0f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            // While the setting is off an update leaves the target where it was, even though the
            // source has moved to 5.
            Near(new Vector3(2f, 0f, 0f), constraint.transform.position);
            VRCConstraintManager.CanExecuteConstraintJobsInEditMode = true;

            GUIHost.Click("Freeze To World");
            GUIHost.Click("AffectsPositionX");
            GUIHost.Click("AffectsPositionY");
            GUIHost.Click("AffectsPositionZ");
            // The first draw applies the four clicks and the second logs the inspector with Freeze
            // To World on and no position axis affected.
            Draw(editor);
            Draw(editor);
            Assert.DoesNotContain(GUIHost.Log, line => line.StartsWith("HelpBox \"\"Execute"));
            Assert.Contains(GUIHost.Log, line => line.StartsWith("  HelpBox \"Freeze To World is enabled, but this constraint is not configured to affect any axes"));

            VRCPositionConstraint other = Constrain<VRCPositionConstraint>(Place("Other", Zero));
            // With two targets selected, the warning is the multi-selection wording; the other
            // constraint has no sources and keeps the defaults.
            Editor both = Open(other, constraint);
            Assert.Contains(GUIHost.Log, line => line.StartsWith("  HelpBox \"One or more of the selected constraints have Freeze To World enabled"));

            // Turning Y back on in the single-target inspector gives the constraint an affected
            // axis again, so neither help box is left.
            GUIHost.Click("AffectsPositionY");
            Draw(editor);
            Draw(editor);
            Assert.DoesNotContain(GUIHost.Log, line => line.Contains("HelpBox"));

            VRCLookAtConstraint lookAt = Constrain<VRCLookAtConstraint>(Place("Looker", Zero));
            lookAt.FreezeToWorld = true;
            Open(lookAt);
            // A look-at constraint affects every axis, so Freeze To World alone never raises the
            // no-axis warning for it.
            Assert.DoesNotContain(GUIHost.Log, line => line.Contains("HelpBox"));
        }

        // Aim's World Up Type and LookAt's Use Up Object choose the fields drawn under them.
        [Fact]
        public void WorldUpFieldsFollowTheirSwitches()
        {
            Start();
            VRCAimConstraint aim = Constrain<VRCAimConstraint>(Place("Aimer", Zero));
            Editor editor = Open(aim);
            Assert.DoesNotContain("World Up Vector", Labels());
            Assert.DoesNotContain("World Up Object", Labels());

            // Skip(8) starts the window at World Up Type, past the first label, the five shared
            // controls and Aim Vector and Up Vector. ObjectUp adds the object field alone.
            GUIHost.SetValue("World Up Type", VRCConstraintBase.WorldUpType.ObjectUp);
            Draw(editor);
            Assert.Equal("World Up Type,World Up Object,Constraint Settings", string.Join(",", Labels().Skip(8).Take(3)));
            GUIHost.SetValue("World Up Type", VRCConstraintBase.WorldUpType.ObjectRotationUp);
            Draw(editor);
            // ObjectRotationUp uses both the vector and the object, while VectorUp below uses the
            // vector alone.
            Assert.Equal("World Up Type,World Up Vector,World Up Object,Constraint Settings", string.Join(",", Labels().Skip(8).Take(4)));
            GUIHost.SetValue("World Up Type", VRCConstraintBase.WorldUpType.VectorUp);
            Draw(editor);
            Assert.Equal("World Up Type,World Up Vector,Constraint Settings", string.Join(",", Labels().Skip(8).Take(3)));
            Assert.Equal(VRCConstraintBase.WorldUpType.VectorUp, aim.WorldUp);

            VRCLookAtConstraint lookAt = Constrain<VRCLookAtConstraint>(Place("Looker", Zero));
            editor = Open(lookAt);
            // Using the up object replaces Roll with the World Up Object field.
            GUIHost.Click("Use Up Object");
            Draw(editor);
            Assert.Contains("World Up Object", Labels());
            Assert.DoesNotContain("Roll", Labels());
            Assert.True(lookAt.UseUpTransform);
        }

        // Activate keeps the pose (the offsets are baked) and sets Is Active and Lock; Zero snaps the target to
        // its source and sets them too.
        [Fact]
        public void ActivateKeepsThePoseAndZeroSnapsToTheSources()
        {
            Start();
            Transform source = Place("Source", new Vector3(1f, 2f, 3f));
            source.rotation = Quaternion.Euler(0f, 90f, 0f);
            Transform target = Place("Target", new Vector3(4f, 0f, 0f));
            target.rotation = Quaternion.Euler(30f, 0f, 0f);
            VRCParentConstraint constraint = Constrain<VRCParentConstraint>(target, source);
            Editor editor = Open(constraint);

            // Activate bakes offsets from the current pose, so the target keeps (4,0,0) and its
            // 30° X tilt even though it differs from the source's pose.
            GUIHost.Click("Activate");
            Draw(editor);
            Near(new Vector3(4f, 0f, 0f), target.position);
            Near(Quaternion.Euler(30f, 0f, 0f), target.rotation);
            Assert.True(constraint.IsActive);
            Assert.True(constraint.Locked);
            // The first draw applies the click and this one logs the toggles as on.
            Draw(editor);
            Assert.Contains("Toggle \"Is Active\" = true", GUIHost.Log);
            Assert.Contains("  Toggle \"Lock\" = true", GUIHost.Log);
            // The baked offsets carry the target along as if it were the source's child.
            source.position += new Vector3(0f, 0f, 1f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(new Vector3(4f, 0f, 1f), target.position);
            Near(Quaternion.Euler(30f, 0f, 0f), target.rotation);

            GUIHost.Click("Is Active");
            GUIHost.Click("Lock");
            Draw(editor);
            Assert.False(constraint.IsActive || constraint.Locked);
            // Zero clears the source's parent offsets and the at-rest value, putting the target
            // exactly on the source's pose.
            GUIHost.Click("Zero");
            Draw(editor);
            Near(source.position, target.position);
            Near(source.rotation, target.rotation);
            Assert.True(constraint.IsActive);
            Assert.True(constraint.Locked);
            Assert.Equal(Zero, constraint.Sources[0].ParentPositionOffset);
            Assert.Equal(Zero, constraint.PositionAtRest);
        }

        // An at-rest edit moves the target; an offset edit (the kind's own, or a parent source's) re-solves with
        // the new offset; with no edit and Lock off, the current pose is baked back, and an update keeps it.
        [Fact]
        public void AtRestAndOffsetEditsMoveTheTargetAndAnUnlockedPoseIsBakedBack()
        {
            Start();
            Transform source = Place("Source", new Vector3(1f, 0f, 0f));
            VRCPositionConstraint constraint = Constrain<VRCPositionConstraint>(Place("Target", Zero), source);
            Editor editor = Open(constraint);
            // Is Active is off by default, so this click turns it on; Lock stays off throughout
            // the first part.
            GUIHost.Click("Is Active");
            GUIHost.SetValue("Position At Rest", new Vector3(0f, 5f, 0f));
            Draw(editor);
            Near(new Vector3(0f, 5f, 0f), constraint.transform.localPosition);

            GUIHost.SetValue("Position Offset", new Vector3(0f, 0f, 2f));
            Draw(editor);
            // The source at (1,0,0) plus the offset (0,0,2) gives (1,0,2).
            Near(new Vector3(1f, 0f, 2f), constraint.transform.position);
            Assert.False(constraint.Locked);

            // The target is moved by hand while unlocked. On the next draw the offset is baked
            // back as target minus source, (3,3,3) - (1,0,0) = (2,3,3), and the at-rest value
            // takes the new pose.
            constraint.transform.position = new Vector3(3f, 3f, 3f);
            Draw(editor);
            Near(new Vector3(2f, 3f, 3f), constraint.PositionOffset);
            Near(new Vector3(3f, 3f, 3f), constraint.PositionAtRest);
            // A second pass is needed to see the baked offset in the log.
            Draw(editor);
            Assert.Contains("  Vector3 \"Position Offset\" = (2, 3, 3)", GUIHost.Log);
            source.position = new Vector3(2f, 0f, 0f);
            // Unlocked, the update keeps the target at (3,3,3) and rebakes the offset to (3,3,3) -
            // (2,0,0) = (1,3,3).
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(new Vector3(3f, 3f, 3f), constraint.transform.position);
            Near(new Vector3(1f, 3f, 3f), constraint.PositionOffset);

            Transform parentSource = Place("Parent Source", new Vector3(0f, 0f, 4f));
            parentSource.rotation = Quaternion.Euler(0f, 90f, 0f);
            VRCParentConstraint parent = Constrain<VRCParentConstraint>(Place("Child", Zero), parentSource);
            editor = Open(parent);
            GUIHost.Click("Element 0 [Parent Source]");
            GUIHost.Click("Is Active");
            // This unlocked pass bakes offsets that keep the child's current pose, including a
            // rotation offset that cancels the source's 90° Y turn.
            Draw(editor);
            GUIHost.SetValue("Sources.source0.ParentPositionOffset", new Vector3(0f, 0f, 1f));
            Draw(editor);
            // The unlocked pass before baked the rotation offset that keeps the child's own rotation.
            Near(new Vector3(1f, 0f, 4f), parent.transform.position);
            Near(Quaternion.identity, parent.transform.rotation);
        }

        // The weight slider sets the weight the solve blends by and keeps it within 0..1; Free edit takes any
        // weight, and an inspector opened on a weight outside 0..1 starts in free edit and keeps it.
        [Fact]
        public void WeightSliderAndFreeEdit()
        {
            Start();
            Transform source = Place("Source", new Vector3(4f, 0f, 0f));
            VRCPositionConstraint constraint = Constrain<VRCPositionConstraint>(Place("Target", Zero), source);
            Editor editor = Open(constraint);
            // Zero puts the target on the source and the at-rest position at 0, so the weight
            // below blends between 0 and (4,0,0).
            GUIHost.Click("Zero");
            Draw(editor);
            Near(new Vector3(4f, 0f, 0f), constraint.transform.position);

            GUIHost.SetValue("Weight", 0.25f);
            Draw(editor);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            // At weight 0.25 the target sits a quarter of the way from rest to the source: 0.25 ×
            // 4 = 1.
            Near(new Vector3(1f, 0f, 0f), constraint.transform.position);
            GUIHost.SetValue("Weight", 3f);
            Draw(editor);
            // Without free edit the slider holds the weight within 0..1, so 3 is stored as 1.
            Assert.Equal(1f, constraint.GlobalWeight);

            GUIHost.Click("Free edit");
            GUIHost.SetValue("Weight", 3f);
            Draw(editor);
            Assert.Equal(3f, constraint.GlobalWeight);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            // A weight of 3 in free edit extrapolates past the source: 3 × 4 = 12.
            Near(new Vector3(12f, 0f, 0f), constraint.transform.position);

            // The weight of 3 lies outside 0..1, so a newly opened inspector starts in free edit
            // instead of clamping it.
            editor = Open(constraint);
            Assert.Contains("Toggle \"Free edit\" = true", GUIHost.Log);
            Assert.Contains("Float \"Weight\" = 3", GUIHost.Log);
            Assert.Equal(3f, constraint.GlobalWeight);
        }

        // The sources list: dropping objects on its header, each source's transform, weight and offsets, "+" and
        // "-", reordering, and the length field, past sixteen sources into the overflow list and back.
        [Fact]
        public void SourcesListAddsRemovesReordersAndResizes()
        {
            Start();
            Transform a = Place("A", Zero);
            Transform b = Place("B", Zero);
            Transform c = Place("C", Zero);
            VRCParentConstraint constraint = Constrain<VRCParentConstraint>(Place("Target", Zero));
            Editor editor = Open(constraint);

            Rect header = GUIHost.RectOf("Sources");
            // The drop lands where the mouse is, so the pointer is placed just inside the Sources
            // header.
            Event.current.mousePosition = new Vector2(header.x + 1f, header.y + 1f);
            DragAndDrop.objectReferences = new Object[] { a.gameObject, new Texture2D(1, 1, TextureFormat.RGBA32, false), b };
            GUIHost.ClearLog();
            // Of the three dropped objects, the GameObject and the Transform become sources with
            // weight 1, and the texture is skipped.
            EditorHost.Draw(editor, EventType.DragPerform);
            DragAndDrop.objectReferences = new Object[0];
            Assert.Equal(2, constraint.Sources.Count);
            Assert.Same(a, constraint.Sources[0].SourceTransform);
            Assert.Same(b, constraint.Sources[1].SourceTransform);
            Assert.Equal(1f, constraint.Sources[1].Weight);

            // The element is unfolded so its fields are drawn and can take values. The foldout
            // label follows the transform, so after the change it reads [C].
            GUIHost.Click("Element 1 [B]");
            Draw(editor);
            GUIHost.SetValue("Sources.source1.SourceTransform", c);
            GUIHost.SetValue("Sources.source1.Weight", 0.25f);
            GUIHost.SetValue("Sources.source1.ParentRotationOffset", new Vector3(0f, 90f, 0f));
            Draw(editor);
            Draw(editor);
            Assert.Contains("  Foldout \"Element 1 [C]\" = true", GUIHost.Log);
            Assert.Equal(new VRCConstraintSource(c, 0.25f, Zero, new Vector3(0f, 90f, 0f)), constraint.Sources[1]);

            // "+" appends a copy of the last source, which gives A, C, C.
            GUIHost.Click("+");
            Draw(editor);
            Assert.Equal(new[] { a, c, c }, Enumerable.Range(0, 3).Select(i => constraint.Sources[i].SourceTransform));
            GUIHost.SetValue("Select", 0);
            // "-" removes the selected element, index 0, which leaves C, C.
            GUIHost.Click("-");
            Draw(editor);
            Assert.Equal(2, constraint.Sources.Count);
            Assert.Same(c, constraint.Sources[0].SourceTransform);
            constraint.Sources[0] = new VRCConstraintSource(a, 1f, Zero, Zero);
            // Reorder moves index 0 to 1, so A and C trade places.
            GUIHost.SetValue("Reorder", (0, 1));
            Draw(editor);
            Assert.Same(c, constraint.Sources[0].SourceTransform);
            Assert.Same(a, constraint.Sources[1].SourceTransform);

            // Twenty sources: the last four go to the overflow list, copies of the last source.
            GUIHost.SetValue("", 20);
            Draw(editor);
            Draw(editor);
            Assert.Equal(20, constraint.Sources.Count);
            Assert.Same(a, constraint.Sources[19].SourceTransform);
            Assert.Contains("  Foldout \"Element 19 [A]\" = false", GUIHost.Log);
            GUIHost.Click("Element 18 [A]");
            Draw(editor);
            // Index 18 is entry 2 of the overflow list, since the first sixteen sources sit
            // outside it.
            GUIHost.SetValue("Sources.overflowList.Array.data[2].SourceTransform", b);
            GUIHost.SetValue("Sources.overflowList.Array.data[2].Weight", 0.5f);
            Draw(editor);
            Assert.Same(b, constraint.Sources[18].SourceTransform);
            Assert.Equal(0.5f, constraint.Sources[18].Weight);
            // Moving index 18 to the front shifts the rest down without changing the count: B, C,
            // A and so on.
            GUIHost.SetValue("Reorder", (18, 0));
            Draw(editor);
            Assert.Equal(new[] { b, c, a }, Enumerable.Range(0, 3).Select(i => constraint.Sources[i].SourceTransform));
            Assert.Equal(20, constraint.Sources.Count);
            GUIHost.SetValue("Select", 0);
            GUIHost.Click("-");
            Draw(editor);
            Assert.Equal(19, constraint.Sources.Count);
            Assert.Same(c, constraint.Sources[0].SourceTransform);

            // Shrinking to two keeps the first two sources, C then A.
            GUIHost.SetValue("", 2);
            Draw(editor);
            Assert.Equal(2, constraint.Sources.Count);
            Assert.Same(a, constraint.Sources[1].SourceTransform);
        }

        // Moving the sources and calling UpdateConstraints moves the target to their weighted average, on the
        // axes the inspector's freeze toggles leave on; the others hold their at-rest value.
        [Fact]
        public void PositionSolveBlendsSourcesByWeightOnTheAffectedAxes()
        {
            Start();
            Transform a = Place("A", Zero);
            Transform b = Place("B", new Vector3(4f, 0f, 0f));
            VRCPositionConstraint constraint = Constrain<VRCPositionConstraint>(Place("Target", new Vector3(0f, 7f, 0f)), a, b);
            SetWeight(constraint, 1, 3f);
            constraint.PositionAtRest = new Vector3(0f, 7f, 0f);
            Lock(constraint);
            Editor editor = Open(constraint);
            // Y is left off, so it holds the at-rest value 7 while X and Z follow the sources.
            GUIHost.Click("AffectsPositionY");
            Draw(editor);
            Assert.False(constraint.AffectsPositionY);

            a.position = new Vector3(0f, 2f, 0f);
            b.position = new Vector3(4f, 2f, 8f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            // Weights 1 and 3: X = (0×1 + 4×3)/4 = 3 and Z = (0×1 + 8×3)/4 = 6, while Y stays at
            // its rest value 7.
            Near(new Vector3(3f, 7f, 6f), constraint.transform.position);

            // Once the constraint is inactive, moving a source leaves the target at its last pose.
            constraint.IsActive = false;
            a.position = new Vector3(-4f, 0f, 0f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(new Vector3(3f, 7f, 6f), constraint.transform.position);
        }

        // The rotation solve: the weighted average rotation then the offset, blended with the at-rest rotation by the
        // weight; the scale solve: the weighted average scale times the offset, unaffected axes at rest.
        [Fact]
        public void RotationAndScaleSolves()
        {
            Start();
            Transform a = Place("A", Zero);
            Transform b = Place("B", Zero);
            b.rotation = Quaternion.Euler(0f, 90f, 0f);
            VRCRotationConstraint rotation = Constrain<VRCRotationConstraint>(Place("Turned", Zero), a, b);
            rotation.RotationOffset = new Vector3(10f, 0f, 0f);
            Lock(rotation);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            // The average of identity and 90° about Y is 45° about Y. The offset is applied after
            // it, as a turn about the target's own X axis.
            Near(Quaternion.Euler(0f, 45f, 0f) * Quaternion.Euler(10f, 0f, 0f), rotation.transform.rotation);
            rotation.GlobalWeight = 0.5f;
            rotation.RotationOffset = Zero;
            rotation.RotationAtRest = new Vector3(0f, -45f, 0f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            // At weight 0.5 with no offset, the result lies halfway between the rest angle -45°
            // and the solved 45°, which is identity.
            Near(Quaternion.identity, rotation.transform.rotation);

            a.localScale = new Vector3(2f, 2f, 2f);
            b.localScale = new Vector3(4f, 4f, 4f);
            VRCScaleConstraint scale = Constrain<VRCScaleConstraint>(Place("Scaled", Zero), a, b);
            scale.ScaleOffset = new Vector3(1f, 2f, 1f);
            scale.AffectsScaleZ = false;
            Lock(scale);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            // The average scale is 3 and the offset (1,2,1) doubles Y, giving (3,6). Z is
            // unaffected and sits at rest, 1.
            Near(new Vector3(3f, 6f, 1f), scale.transform.localScale);
            // ActivateConstraint bakes the offset that keeps the current scale, (3,6)/3 = (1,2).
            // With B at 6 the average becomes 4, so the result is (4,8) on X and Y.
            scale.ActivateConstraint();
            b.localScale = new Vector3(6f, 6f, 6f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(new Vector3(4f, 8f, 1f), scale.transform.localScale);
        }

        // The parent solve: each source carries the target as a child with its own offsets, the poses blended by weight;
        // a rotation axis left off holds its at-rest angle.
        [Fact]
        public void ParentSolveCarriesTheTargetAsAChildOfEachSource()
        {
            Start();
            Transform a = Place("A", Zero);
            Transform b = Place("B", new Vector3(0f, 4f, 0f));
            VRCParentConstraint constraint = Constrain<VRCParentConstraint>(Place("Carried", Zero), a, b);
            constraint.Sources[0] = new VRCConstraintSource(a, 1f, new Vector3(0f, 0f, 1f), Zero);
            constraint.Sources[1] = new VRCConstraintSource(b, 1f, new Vector3(0f, 0f, 1f), Zero);
            Lock(constraint);
            a.rotation = Quaternion.Euler(0f, 90f, 0f);
            b.rotation = Quaternion.Euler(0f, 90f, 0f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            // The offset (0,0,1) turned 90° about Y becomes (1,0,0), so A carries the target to
            // (1,0,0) and B to (1,4,0). Their equal-weight average is (1,2,0).
            Near(new Vector3(1f, 2f, 0f), constraint.transform.position);
            Near(Quaternion.Euler(0f, 90f, 0f), constraint.transform.rotation);

            // With B at weight 0 only A counts. The offset turned 45° about X gives (0, -0.7071,
            // 0.7071), and the rotation takes 45° on X from A and the rest angle 30° on Y.
            SetWeight(constraint, 1, 0f);
            constraint.AffectsRotationY = false;
            constraint.RotationAtRest = new Vector3(0f, 30f, 0f);
            a.rotation = Quaternion.Euler(45f, 0f, 0f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(new Vector3(0f, -0.7071f, 0.7071f), constraint.transform.position);
            Near(Quaternion.Euler(45f, 30f, 0f), constraint.transform.rotation);
        }

        // The aim solve: the aim axis points at the sources and the up axis leans to the up each World Up Type names.
        [Fact]
        public void AimSolvePointsTheAimAxisAndFollowsTheWorldUpType()
        {
            Start();
            Transform source = Place("Source", new Vector3(0f, 0f, 5f));
            Transform upObject = Place("Up Object", new Vector3(0f, -3f, 0f));
            upObject.rotation = Quaternion.Euler(0f, 0f, 90f);
            VRCAimConstraint aim = Constrain<VRCAimConstraint>(Place("Aimer", Zero), source);
            // The aim axis is the target's right axis, so in every case below right must face the
            // source along +Z.
            aim.AimAxis = Vector3.right;
            aim.WorldUpTransform = upObject;
            aim.WorldUpVector = Vector3.right;
            Lock(aim);
            // SceneUp gives world up. ObjectUp points towards the up object's position, which is
            // straight down. ObjectRotationUp turns the up vector (right) by the object's 90° Z
            // rotation, which gives up. VectorUp takes the vector as it is.
            var cases = new (VRCConstraintBase.WorldUpType type, Vector3 up)[]
            {
                (VRCConstraintBase.WorldUpType.SceneUp, Vector3.up),
                (VRCConstraintBase.WorldUpType.ObjectUp, new Vector3(0f, -1f, 0f)),
                (VRCConstraintBase.WorldUpType.ObjectRotationUp, Vector3.up),
                (VRCConstraintBase.WorldUpType.VectorUp, Vector3.right),
                (VRCConstraintBase.WorldUpType.None, Vector3.up),
            };
            foreach (var (type, up) in cases)
            {
                aim.WorldUp = type;
                VRCAvatarDynamicsScheduler.UpdateConstraints();
                Near(Vector3.forward, aim.transform.right);
                Near(up, aim.transform.up);
            }

            // Aiming up with the up axis to the left is a turn about Z; Y is left at its at-rest angle.
            aim.AffectsRotationY = false;
            aim.RotationAtRest = new Vector3(0f, 30f, 0f);
            aim.WorldUpVector = new Vector3(-1f, 0f, 0f);
            source.position = new Vector3(0f, 5f, 0f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            // A 90° turn about Z points right up and up to -X, and Y stays at its rest angle of
            // 30°.
            Near(Quaternion.Euler(0f, 30f, 90f), aim.transform.rotation);
        }

        // The look-at solve: forward to the sources, rolled by Roll, or up towards the up object when it is used.
        [Fact]
        public void LookAtSolveFacesTheSourcesWithRollOrUpObject()
        {
            Start();
            Transform source = Place("Source", new Vector3(0f, 0f, 5f));
            Transform upObject = Place("Up Object", Zero);
            upObject.rotation = Quaternion.Euler(0f, 0f, -90f);
            VRCLookAtConstraint lookAt = Constrain<VRCLookAtConstraint>(Place("Looker", Zero), source);
            lookAt.WorldUpTransform = upObject;
            lookAt.Roll = 90f;
            Lock(lookAt);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(Vector3.forward, lookAt.transform.forward);
            // Roll turns the look-at's up about its forward axis, so 90° takes it from up to -X.
            Near(new Vector3(-1f, 0f, 0f), lookAt.transform.up);

            // With the up object used, Roll no longer applies. The object's -90° Z rotation turns
            // its up to +X, and the target follows it while facing the source behind it.
            lookAt.UseUpTransform = true;
            source.position = new Vector3(0f, 0f, -5f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(new Vector3(0f, 0f, -1f), lookAt.transform.forward);
            Near(Vector3.right, lookAt.transform.up);
        }

        // Solve In Local Space works with the local values (the parents' space); Freeze To World holds the affected axes
        // at their world pose, and unfreezing with Rebake Offsets When Unfrozen keeps that pose, without it the target
        // returns to its sources.
        [Fact]
        public void LocalSpaceAndFreezeToWorld()
        {
            Start();
            Transform sourceParent = Place("Source Parent", new Vector3(-5f, 0f, 0f));
            Transform source = Place("Source", new Vector3(-4f, 2f, 3f), sourceParent);
            Transform targetParent = Place("Target Parent", new Vector3(10f, 0f, 0f));
            VRCPositionConstraint constraint = Constrain<VRCPositionConstraint>(Place("Target", Zero, targetParent), source);
            Lock(constraint);
            Editor editor = Open(constraint);
            GUIHost.Click("Solve In Local Space");
            Draw(editor);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            // In local space the target copies the source's local position: (-4,2,3) under a
            // parent at (-5,0,0) is (1,2,3), set as the target's local value.
            Near(new Vector3(1f, 2f, 3f), constraint.transform.localPosition);
            GUIHost.Click("Solve In Local Space");
            Draw(editor);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            // Back in world space, the target sits on the source's world position.
            Near(new Vector3(-4f, 2f, 3f), constraint.transform.position);

            GUIHost.Click("Freeze To World");
            GUIHost.Click("AffectsPositionZ");
            Draw(editor);
            // This first update takes the frozen world pose; afterwards neither moving the parent
            // nor moving the source shifts X or Y, and Z, now unaffected, sits at 0.
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            targetParent.position = new Vector3(20f, 0f, 0f);
            source.position = new Vector3(1f, 1f, 1f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(new Vector3(-4f, 2f, 0f), constraint.transform.position);

            GUIHost.Click("Freeze To World");
            GUIHost.Click("Rebake Offsets When Unfrozen");
            Draw(editor);
            // With rebake on, unfreezing keeps (-4,2,0), and the new offset makes the target
            // follow the source's later moves: +1 on X gives -3.
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(new Vector3(-4f, 2f, 0f), constraint.transform.position);
            source.position = new Vector3(2f, 1f, 1f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(new Vector3(-3f, 2f, 0f), constraint.transform.position);

            constraint.FreezeToWorld = true;
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            source.position = new Vector3(3f, 1f, 1f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(new Vector3(-3f, 2f, 0f), constraint.transform.position);
            // Unfrozen without rebake, the target goes back to the offset baked before: X = 3 - 5
            // = -2 and Y = 1 + 1 = 2.
            constraint.FreezeToWorld = false;
            constraint.RebakeOffsetsWhenUnfrozen = false;
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(new Vector3(-2f, 2f, 0f), constraint.transform.position);
        }

        // The editor's load hook starts the constraint manager however often it runs, the reload event stops it
        // (constraints no longer update) and the next load starts it again.
        [Fact]
        public void LoadHookStartsTheManagerAndTheReloadEventStopsIt()
        {
            Start();
            // Start has already raised the load hooks once, and raising them again must leave a
            // single working manager.
            EditorHost.RaiseInitializeOnLoadMethods();
            Transform source = Place("Source", Zero);
            VRCPositionConstraint constraint = Constrain<VRCPositionConstraint>(Place("Target", Zero), source);
            Lock(constraint);
            source.position = new Vector3(1f, 0f, 0f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(source.position, constraint.transform.position);

            // After the reload event the manager is stopped, so the update leaves the target at
            // (1,0,0).
            EditorHost.RaiseBeforeAssemblyReload();
            source.position = new Vector3(2f, 0f, 0f);
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(new Vector3(1f, 0f, 0f), constraint.transform.position);

            // Raising the load hooks again restarts the manager, and the next update catches the
            // target up to the source.
            EditorHost.RaiseInitializeOnLoadMethods();
            VRCAvatarDynamicsScheduler.UpdateConstraints();
            Near(source.position, constraint.transform.position);
        }
    }
}
