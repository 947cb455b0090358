/*
 * The scenes, prefabs and assets of the game, built in code the way the editor would have saved
 * them: blank placeholder art (one box mesh, a blank sprite, plain materials) and every field the
 * scripts read wired. Register builds the assets and prefabs and registers the scenes in build
 * order; the prefabs live under one inactive root kept across scene loads, so they never wake.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEditor.Events;
using TMPro;

public static partial class Layout
{
    // the server port the lobby's client connects to
    public static int port = 26950;

    // a unit box, x and z from -0.5 to 0.5, y from 0 to 1
    static Mesh box;
    static Sprite blank;
    static Transform prefabs;

    public static void Register()
    {
        box = new Mesh();
        box.name = "Box";
        Vector3[] vertices = new Vector3[8];
        for (int i = 0; i < 8; i++)
            vertices[i] = new Vector3((i & 1) - 0.5f, (i >> 1) & 1, ((i >> 2) & 1) - 0.5f);
        box.vertices = vertices;
        blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));

        GameObject root = new GameObject("Prefabs");
        root.SetActive(false);
        Object.DontDestroyOnLoad(root);
        prefabs = root.transform;

        BuildPrefabs();

        Player.AddScene("MainMenu", MainMenu);
        Player.AddScene("GameScene", GameScene);
        Player.AddScene("Lobby", Lobby);
    }

    // an empty object under the parent (a scene root for null)
    static GameObject Child(Transform parent, string name, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static GameObject Prefab(string name)
    {
        return Child(prefabs, name);
    }

    static GameObject Ui(Transform parent, string name, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = Child(parent, name, x, y, z);
        go.AddComponent<RectTransform>();
        return go;
    }

    static GameObject CanvasUi(Transform parent, string name, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = Ui(parent, name, x, y, z);
        go.AddComponent<Canvas>();
        return go;
    }

    static TextMeshProUGUI Label(Transform parent, string name, string text = "")
    {
        TextMeshProUGUI label = Ui(parent, name).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    static Image Picture(Transform parent, string name)
    {
        return Ui(parent, name).AddComponent<Image>();
    }

    // a button with an image and a "Text" child holding the caption
    static Button Btn(Transform parent, string name, string text)
    {
        GameObject go = Ui(parent, name);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        Label(go.transform, "Text", text);
        return button;
    }

    static Button Btn(Transform parent, string name, string text, UnityAction call)
    {
        Button button = Btn(parent, name, text);
        UnityEventTools.AddPersistentListener(button.onClick, call);
        return button;
    }

    // a button that sets the target active or inactive
    static Button Btn(Transform parent, string name, string text, GameObject target, bool active)
    {
        Button button = Btn(parent, name, text);
        UnityEventTools.AddBoolPersistentListener(button.onClick, target.SetActive, active);
        return button;
    }

    static InputField Field(Transform parent, string name, string text)
    {
        InputField field = Ui(parent, name).AddComponent<InputField>();
        field.text = text;
        return field;
    }

    static Material Mat(Color color)
    {
        Material material = new Material(Shader.Find("Standard"));
        material.color = color;
        return material;
    }

    // a box model with the given materials
    static GameObject Model(Transform parent, string name, Vector3 position, Vector3 scale, params Color[] colors)
    {
        GameObject go = Child(parent, name, position.x, position.y, position.z);
        go.transform.localScale = scale;
        go.AddComponent<MeshFilter>().sharedMesh = box;
        Material[] materials = new Material[colors.Length];
        for (int i = 0; i < colors.Length; i++)
            materials[i] = Mat(colors[i]);
        go.AddComponent<MeshRenderer>().materials = materials;
        return go;
    }

    static BoxCollider Collider(GameObject go, Vector3 center, Vector3 size)
    {
        BoxCollider collider = go.AddComponent<BoxCollider>();
        collider.center = center;
        collider.size = size;
        return collider;
    }

    static void Events()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    // sets a private serialized field, as the inspector does
    static void Set(Object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
