/*
 * Custom Unity inspector for VRCProjectSettings that draws the default fields plus a button, which
 * copies the layer collision matrix from UpdateLayers.GetLayerCollisionArray into the serialized
 * layerCollisionArr.
 */
using UnityEditor;
using UnityEngine;

namespace VRC.Core.Editor;

[CustomEditor(typeof(VRCProjectSettings))]
public class VRCProjectSettingsEditor : UnityEditor.Editor
{
    private SerializedObject serializedSettings;

    private SerializedProperty layersProperty;

    private SerializedProperty numLayersProperty;

    private SerializedProperty layerCollisionArrProperty;

    private SerializedProperty queriesHitTriggersProperty;

    private void OnEnable()
    {
        // The properties are bound to a SerializedObject created once per enable, so
        // OnInspectorGUI relies on OnEnable having run first.
        serializedSettings = new SerializedObject(base.target);
        layersProperty = serializedSettings.FindProperty("numLayers");
        numLayersProperty = serializedSettings.FindProperty("numLayers");
        layerCollisionArrProperty = serializedSettings.FindProperty("layerCollisionArr");
        queriesHitTriggersProperty = serializedSettings.FindProperty("queriesHitTriggers");
    }

    public override void OnInspectorGUI()
    {
        // Refreshes the serialized copy from the target before drawing.
        serializedSettings.Update();
        DrawDefaultInspector();
        if (GUILayout.Button("Update Collision Array"))
        {
            UpdateLayerCollisionArray();
            serializedSettings.ApplyModifiedProperties();
        }
    }

    private void UpdateLayerCollisionArray()
    {
        bool[] layerCollisionArray = UpdateLayers.GetLayerCollisionArray();
        // Resizing first makes the serialized array match the source length, so every index
        // written below exists and stale trailing entries are dropped.
        layerCollisionArrProperty.arraySize = layerCollisionArray.Length;
        for (int i = 0; i < layerCollisionArray.Length; i++)
        {
            layerCollisionArrProperty.GetArrayElementAtIndex(i).boolValue = layerCollisionArray[i];
        }
        Undo.RecordObject(base.target, "Updated Layer Collision Array");
        serializedSettings.ApplyModifiedProperties();
    }
}
