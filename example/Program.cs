// The example: the host's part for the editor code (Unity's) and the caller's part for VRC.Core. See README, "Commands".
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using VRC.Core;
using VRC.Dynamics;
using VRC.SDK3.Dynamics.Constraint.Components;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Any unrecognised command line prints this text and exits with 2. "editor" needs one of the
    /// six kinds, and "api" needs exactly three more arguments.
    /// </summary>
    private const string Usage = "usage: Example editor <aim|lookat|parent|position|rotation|scale> [click:<label> | set:<key>=<value>]...\n"
                                 + "       Example settings [click:<label> | set:<key>=<value>]...\n"
                                 + "       Example api <baseUrl> <groupId> <worldInstanceId>";

    public static int Main(string[] args)
    {
        switch (args.FirstOrDefault())
        {
            // ConstraintType is called twice, once to choose this case and once for the argument.
            // An unknown kind returns null and falls through to the usage text.
            case "editor" when args.Length > 1 && ConstraintType(args[1]) != null:
                return Constraint(ConstraintType(args[1]), args.Skip(2).ToArray());
            case "settings":
                return Settings(args.Skip(1).ToArray());
            case "api" when args.Length == 4:
                return Api(args[1], args[2], args[3]);
            default:
                Console.Error.WriteLine(Usage);
                return 2;
        }
    }

    private static Type ConstraintType(string kind)
    {
        switch (kind)
        {
            case "aim": return typeof(VRCAimConstraint);
            case "lookat": return typeof(VRCLookAtConstraint);
            case "parent": return typeof(VRCParentConstraint);
            case "position": return typeof(VRCPositionConstraint);
            case "rotation": return typeof(VRCRotationConstraint);
            case "scale": return typeof(VRCScaleConstraint);
            default: return null;
        }
    }

    /// <summary>A target driven by one constraint with two sources, inspected with the host's input.</summary>
    private static int Constraint(Type kind, string[] inputs)
    {
        // The load hooks run before the scene is built and before Inspect creates the editor.
        EditorHost.RaiseInitializeOnLoadMethods();
        Transform target = new GameObject("Target").transform;
        Transform first = new GameObject("Source A").transform;
        // The two sources are placed differently so each constraint kind has distinct values to
        // blend. A sits at (2,0,0), turned 90 degrees about Y, at double scale. B sits at (0,2,2),
        // turned 90 degrees about Z, at its default scale.
        first.position = new Vector3(2f, 0f, 0f);
        first.rotation = Quaternion.Euler(0f, 90f, 0f);
        first.localScale = new Vector3(2f, 2f, 2f);
        Transform second = new GameObject("Source B").transform;
        second.position = new Vector3(0f, 2f, 2f);
        second.rotation = Quaternion.Euler(0f, 0f, 90f);
        VRCConstraintBase constraint = (VRCConstraintBase)target.gameObject.AddComponent(kind);
        // Both sources are built with the same arguments apart from their transform.
        constraint.Sources = new VRCConstraintSourceKeyableList(new[]
        {
            new VRCConstraintSource(first, 1f, Vector3.zero, Vector3.zero),
            new VRCConstraintSource(second, 1f, Vector3.zero, Vector3.zero)
        });
        // Parse looks up set: values by these objects' names, so "set:key=Source A" hands over
        // that transform.
        Transform[] scene = { target, first, second };
        Inspect(constraint, inputs, scene, () =>
        {
            foreach (Transform transform in scene)
            {
                // Prints world position, Euler angles and lossy scale, each component to at most
                // three decimals.
                Console.WriteLine(transform.name + ": position " + transform.position.ToString("0.###") + ", rotation "
                                  + transform.eulerAngles.ToString("0.###") + ", scale " + transform.lossyScale.ToString("0.###"));
            }
        });
        return 0;
    }

    /// <summary>The project settings asset, with a pair of physics layers set to ignore each other first.</summary>
    private static int Settings(string[] inputs)
    {
        EditorHost.RaiseInitializeOnLoadMethods();
        Physics.IgnoreLayerCollision(3, 5, true);
        Console.WriteLine("Physics: layers 3 and 5 ignore each other");
        VRCProjectSettings settings = ScriptableObject.CreateInstance<VRCProjectSettings>();
        settings.name = "ProjectSettings";
        Inspect(settings, inputs, new Object[0], () =>
        {
            // A null array prints as zero entries and "none".
            bool[] collisions = settings.layerCollisionArr ?? new bool[0];
            // Index i reads as layer i/32 against layer i%32, so a false entry at 101 prints
            // "3-5". Only false entries are listed.
            string ignored = string.Join(", ", Enumerable.Range(0, collisions.Length).Where(i => !collisions[i]).Select(i => i / 32 + "-" + i % 32));
            Console.WriteLine("layerCollisionArr: " + collisions.Length + " entries; layer pairs that do not collide: " + (ignored.Length > 0 ? ignored : "none"));
        });
        return 0;
    }

    /// <summary>
    /// Unity's part after the load hooks and the scene: the inspector from CreateEditor, a draw, the host's input on
    /// the next draw (and the constraint update that follows when the constraint is active), then the reload hook.
    /// </summary>
    private static void Inspect(Object target, string[] inputs, Object[] scene, Action printState)
    {
        UnityEditor.Editor editor = UnityEditor.Editor.CreateEditor(target);
        Console.WriteLine("== before");
        printState();
        EditorHost.Draw(editor);
        GUIHost.PrintLog();
        foreach (string input in inputs)
        {
            if (input.StartsWith("click:"))
            {
                // Everything after "click:" is the label, spaces included.
                GUIHost.Click(input.Substring(6));
            }
            else if (input.StartsWith("set:") && input.Contains('='))
            {
                // The key runs from after "set:" to the first '=', and the value is the rest,
                // which may itself contain '=': "set:a=b=c" gives key "a" and value "b=c".
                string key = input.Substring(4, input.IndexOf('=') - 4);
                GUIHost.SetValue(key, Parse(input.Substring(input.IndexOf('=') + 1), scene));
            }
            else
            {
                // Unrecognised inputs are reported but neither stop the run nor change the exit
                // code.
                Console.Error.WriteLine("ignored (not click:<label> or set:<key>=<value>): " + input);
            }
        }
        // Clearing here keeps the first draw's log out of the "after" output.
        GUIHost.ClearLog();
        EditorHost.Draw(editor);
        // The scheduler runs only for an active constraint; the settings asset never passes this
        // test.
        if (target is VRCConstraintBase constraint && constraint.IsActive)
        {
            VRCAvatarDynamicsScheduler.UpdateConstraints();
        }
        Console.WriteLine("== after " + string.Join(" ", inputs));
        GUIHost.PrintLog();
        printState();
        GUIHost.ClearInput();
        EditorHost.RaiseBeforeAssemblyReload();
    }

    /// <summary>A value from the command line: "None", a scene object's name, "x,y,z" as a Vector3, else the text.</summary>
    private static object Parse(string text, Object[] scene)
    {
        // Parentheses are trimmed first, so Vector3 text such as "(1, 2, 3)" parses back;
        // NumberStyles.Float tolerates the spaces.
        string[] parts = text.Trim('(', ')').Split(',');
        // The checks run in order. "None" gives null even if an object has that name, and an
        // object's name wins over vector text.
        if (text == "None")
        {
            return null;
        }
        if (scene.FirstOrDefault(o => o.name == text) is Object named)
        {
            return named;
        }
        // Invariant culture makes '.' the decimal mark. Anything other than exactly three numbers,
        // such as "1,2", stays a string.
        if (parts.Length == 3 && parts.All(p => float.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
        {
            float[] xyz = parts.Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }
        return text;
    }

    /// <summary>
    /// The caller's part: API pointed at the server, the seed's user signed in, a group and a world instance fetched
    /// by id. The callbacks come on the thread pool, so each call is waited for.
    /// </summary>
    private static int Api(string baseUrl, string groupId, string instanceId)
    {
        API.BaseUrl = baseUrl;
        ApiModelContainer<APIUser> signIn = new ApiModelContainer<APIUser>();
        // Wait returns whichever container completed the request, through success or through
        // error.
        ApiContainer reply = Wait<ApiContainer>(done =>
        {
            // One completion action serves both callbacks, so a failed sign-in still ends the
            // wait.
            signIn.OnSuccess = signIn.OnError = done;
            API.SendGetRequest("auth/user", signIn);
        });
        // A failed sign-in prints the container's code and error and exits with 1, skipping the
        // later fetches.
        if (!reply.PassedValidation)
        {
            Console.WriteLine("sign-in failed: " + reply.Code + " " + reply.Error);
            return 1;
        }
        // The signed-in model becomes APIUser.CurrentUser before the group and instance calls.
        APIUser.CurrentUser = (APIUser)signIn.Model;
        Console.WriteLine("signed in as " + APIUser.CurrentUser.id);

        // Success and error both resolve the wait with a line of text, so the exit code is worked
        // out from that text at the end.
        string group = Wait<string>(done => APIGroup.GetGroup(groupId,
            g => done("group " + g.id + ": " + g.name + " (" + g.shortCode + "." + g.discriminator + "), owner " + g.ownerId + ", "
                      + g.memberCount + " members, " + g.onlineMemberCount + " online, privacy " + g.privacy + ", join " + g.joinState),
            error => done("group " + groupId + ": error: " + error)));
        Console.WriteLine(group);

        string instance = Wait<string>(done => ApiWorldInstance.CreateOrFetch(instanceId,
            i => done("world instance " + i.id + ": world " + i.worldId + ", instance " + i.instanceId + ", name " + i.name + ", type " + i.type
                      + ", region " + i.region + ", owner " + i.ownerId + ", " + i.count + "/" + i.capacity + " users, " + (i.active ? "active" : "inactive")),
            error => done("world instance " + instanceId + ": error: " + error)));
        Console.WriteLine(instance);
        // Exits with 1 when either line contains ": error: ", the marker the error callbacks add;
        // otherwise exits with 0.
        return group.Contains(": error: ") || instance.Contains(": error: ") ? 1 : 0;
    }

    private static T Wait<T>(Action<Action<T>> call)
    {
        TaskCompletionSource<T> result = new TaskCompletionSource<T>();
        // TrySetResult keeps the first value and ignores later ones, so callbacks that fire twice
        // do not throw.
        call(value => result.TrySetResult(value));
        // Blocks the caller for up to 30 seconds. If nothing completes in time, WaitAsync throws
        // TimeoutException, which leaves Main unhandled.
        return result.Task.WaitAsync(TimeSpan.FromSeconds(30)).GetAwaiter().GetResult();
    }
}
