// Stand-in for a Unity scene file and its loader. A scene is a text file (scenes/<app>.scene):
//   path: Type, Type     an object at that path (parents made as needed) with those components;
//                        a path starting with '!' starts inactive
//   Type.field = path    sets a serialized field of the first component of that type: to the object at
//                        the path, to its component of the field's type, to "@file" (a TextAsset read
//                        from src/Data), to a JSON value ([...] or {...}, for lists and plain classes),
//                        or to a plain value (bool, number, string)
//   path.Type.field = .. the same for the component of that type on the object at that path;
//                        field.field sets a field of an object the field holds (made if null); field.N an element
//   Type = @file|{...}   fills the component's fields from JSON (a file of src/Data, or inline)
//   path.tag = Tag       sets the object's tag
//   an array or List field takes a path (its children), an array a list "a, b, c"; a Sprite takes a name (a blank
//                        placeholder, one a name)
//   path -> Type.Method  the Button (or Toggle) at the path calls that public method of the first
//                        component of that type (or of path.Type), as an Inspector listener would
//   path -> obj.GameObject.SetActive(true)  a GameObject's own method, as a listener can call
//   path -> Type.Method(arg)  the same with a fixed argument (an object path or a plain value); the copy
//                        Instantiate makes of the control passes its own copy of an argument inside it
//   Type.field -> Type.Method a UnityEvent field (field.field: one inside a plain class; path.Type.field) calls it
//                        (with a fixed argument too: Type.field -> Type.Method(arg))
//   Type.field = null    leaves the field empty (also after a line that set it; Fill skips it); a property (Toggle.isOn) is set like a field
// Then every serialized field the scene leaves null is filled as Unity would hold it: a new child object
// named after the field (a GameObject, an engine component, or a project component that the scene does
// not hold already), empty arrays and lists, new plain serializable objects and "" for strings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    public static class SceneLoader
    {
        static readonly Assembly game = typeof(GeneralData).Assembly;

        public static string ScenePath(string app) => Path.Combine(AppContext.BaseDirectory, "scenes", app + ".scene");

        public static string DataDir => Path.Combine(AppContext.BaseDirectory, "Data");

        /// <summary>Scene lines read after the file's (the Player's --set): the same scene set up for another course.</summary>
        public static readonly List<string> Extra = new List<string>();

        public static GameObject Build(string app)
        {
            string[] lines = File.ReadAllLines(ScenePath(app)).Concat(Extra).ToArray();
            GameObject root = null;
            Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
            List<(string path, bool active)> activation = new List<(string, bool)>();
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.Contains("->") || line.Contains(" = ")) continue;
                int colon = line.IndexOf(':');
                string path = (colon < 0 ? line : line.Substring(0, colon)).Trim();
                bool active = !path.StartsWith("!");
                path = path.TrimStart('!');
                GameObject go = Object(objects, path);
                if (root == null) { root = go; root.SetActive(false); }
                else activation.Add((path, active));
                if (colon >= 0)
                    foreach (string typeName in line.Substring(colon + 1).Split(',', StringSplitOptions.RemoveEmptyEntries))
                        go.AddComponent(TypeOf(typeName.Trim()));
            }
            foreach ((string path, bool active) in activation) objects[path].SetActive(active);
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.StartsWith("#")) continue;
                if (line.Contains("->")) Listen(root, objects, line);
                else if (line.Contains(" = ")) Link(root, objects, line);
            }
            Fill(root);
            root.SetActive(true);
            return root;
        }

        static GameObject Object(Dictionary<string, GameObject> objects, string path)
        {
            if (objects.TryGetValue(path, out GameObject go)) return go;
            int slash = path.LastIndexOf('/');
            go = new GameObject(path.Substring(slash + 1), typeof(RectTransform));
            if (slash >= 0) go.transform.SetParent(Object(objects, path.Substring(0, slash)).transform, false);
            return objects[path] = go;
        }

        static Type TypeOf(string name) =>
            game.GetType(name) ?? typeof(Image).Assembly.GetType(name) ?? typeof(Image).Assembly.GetTypes().FirstOrDefault(t => t.Name == name)
            ?? throw new ArgumentException("scene: no type " + name);

        static Component First(GameObject root, string typeName) =>
            root.GetComponentsInChildren<Component>(true).FirstOrDefault(c => c.GetType().Name == typeName || c.GetType().FullName == typeName)
            ?? throw new ArgumentException("scene: no component " + typeName);

        static GameObject At(GameObject root, string path)
        {
            Transform t = root.transform;
            foreach (string name in path.Split('/').Skip(1))
                t = t.Cast<Transform>().FirstOrDefault(c => c.name == name) ?? throw new ArgumentException("scene: no object " + path);
            return t.gameObject;
        }

        static void Link(GameObject root, Dictionary<string, GameObject> objects, string line)
        {
            string[] sides = line.Split(" = ", 2);
            string target = sides[0].Trim(), value = sides[1].Trim();
            string[] names = target.Split('.');
            if (names.Length == 2 && names[1] == "tag" && objects.TryGetValue(names[0], out GameObject tagged)) { tagged.tag = value; return; }
            object owner = Owner(root, objects, names, out int next);
            if (next == names.Length) { Newtonsoft.Json.JsonConvert.PopulateObject(value.StartsWith("@") ? File.ReadAllText(Path.Combine(DataDir, value.Substring(1))) : value, owner); return; }
            for (int i = next; i < names.Length; i++)
            {
                if (owner is IList list && int.TryParse(names[i], out int index))
                {
                    if (i < names.Length - 1) owner = list[index];
                    else list[index] = Value(root, objects, list.GetType().IsArray ? list.GetType().GetElementType() : list.GetType().GetGenericArguments()[0], value);
                    continue;
                }
                FieldInfo f = null;
                for (Type t = owner.GetType(); f == null && t != null; t = t.BaseType)
                    f = t.GetField(names[i], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly); // as Fill sees it (= null)
                PropertyInfo p = f == null && i == names.Length - 1 ? owner.GetType().GetProperty(names[i]) : null;
                if (f == null && p == null) throw new ArgumentException("scene: no field " + target);
                if (p != null) p.SetValue(owner, Value(root, objects, p.PropertyType, value));
                else if (i == names.Length - 1 && value == "null") { f.SetValue(owner, null); empty.Add((owner, f)); }
                else if (i == names.Length - 1) f.SetValue(owner, Value(root, objects, f.FieldType, value));
                else if (f.GetValue(owner) is object inner) owner = inner;
                else { inner = Activator.CreateInstance(f.FieldType, true); f.SetValue(owner, inner); owner = inner; }
            }
        }

        /// <summary>"Type.x": the first component of that type in the scene; "path.Type.x": the one on the object at that
        /// path. next is the index of the first name after the component.</summary>
        static Component Owner(GameObject root, Dictionary<string, GameObject> objects, string[] names, out int next)
        {
            Component c = null;
            if (names.Length > 1 && objects.TryGetValue(names[0], out GameObject go))
                c = go.GetComponents<Component>().FirstOrDefault(k => k.GetType().Name == names[1]);
            next = c ? 2 : 1;
            return c ? c : First(root, names[0]);
        }

        static object Value(GameObject root, Dictionary<string, GameObject> objects, Type type, string value)
        {
            if (value.StartsWith("@"))
            {
                string file = Path.Combine(DataDir, value.Substring(1));
                TextAsset asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
                if (type.IsArray) { Array a = Array.CreateInstance(type.GetElementType(), 1); a.SetValue(asset, 0); return a; }
                if (typeof(IList).IsAssignableFrom(type)) { IList l = (IList)Activator.CreateInstance(type); l.Add(asset); return l; }
                return asset;
            }
            if (objects.TryGetValue(value, out GameObject go))
            {
                if (type == typeof(GameObject)) return go;
                if (typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type) ?? throw new ArgumentException("scene: no " + type.Name + " on " + value);
                bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
                if (type.IsArray || isList)
                {
                    Type e = isList ? type.GetGenericArguments()[0] : type.GetElementType();
                    List<object> items = go.transform.Cast<Transform>().Select(t => e == typeof(GameObject) ? (object)t.gameObject : t.GetComponent(e)).Where(x => x != null).ToList();
                    if (isList) { IList l = (IList)Activator.CreateInstance(type); items.ForEach(x => l.Add(x)); return l; }
                    Array a = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
            }
            if (value.StartsWith("[") || value.StartsWith("{")) return Newtonsoft.Json.JsonConvert.DeserializeObject(value, type);
            if (type.IsArray && value.Contains(','))
            {
                string[] items = value.Split(',');
                Array a = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(Value(root, objects, type.GetElementType(), items[i].Trim()), i);
                return a;
            }
            if (type == typeof(Sprite)) return Placeholder(value);
            if (type.IsEnum) return Enum.Parse(type, value);
            return System.Convert.ChangeType(value.Trim('"'), type, CultureInfo.InvariantCulture);
        }

        static void Listen(GameObject root, Dictionary<string, GameObject> objects, string line)
        {
            string[] sides = line.Split("->", 2);
            string left = sides[0].Trim();
            GameObject go = left.Contains('.') ? null : At(root, left);
            string call = sides[1].Trim(), arg = null;
            int paren = call.IndexOf('(');
            if (paren > 0) { arg = call.Substring(paren + 1).TrimEnd(')').Trim(); call = call.Substring(0, paren); }
            string[] names = call.Split('.');
            string methodName = names[names.Length - 1];
            Func<object> target = names[names.Length - 2] == "GameObject" ? () => objects[names[0]] : () => Owner(root, objects, names, out _);
            Type type = TypeOf(names[names.Length - 2]);
            MethodInfo m = (arg == null ? type.GetMethod(methodName, Type.EmptyTypes)
                : type.GetMethods().FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == 1)) ?? throw new ArgumentException("scene: no method " + call);
            UnityAction action = () => m.Invoke(m.IsStatic ? null : target(), null);
            if (go == null)
            {
                object value = arg == null ? null : Value(root, objects, m.GetParameters()[0].ParameterType, arg);
                object ev = EventField(root, objects, left); // UnityEvent or UnityEvent<T> (InputField.onEndEdit): both take a no-arg call
                ev.GetType().GetMethod("AddPersistentListener", new[] { typeof(UnityAction) }).Invoke(ev, new object[] { arg == null ? action : () => m.Invoke(target(), new[] { value }) });
                return;
            }
            // A call on the control's own component (left.Type.Method): a copy calls its own, as Unity re-points it.
            bool own = names.Length == 3 && names[0] == left;
            if (arg != null || own)
            {
                SceneCall sc = go.AddComponent<SceneCall>();
                sc.target = target; sc.method = m; sc.own = own ? type : null;
                sc.argument = arg == null ? null : Value(root, objects, m.GetParameters()[0].ParameterType, arg);
                action = sc.Call;
            }
            Toggle toggle = go.GetComponent<Toggle>();
            if (toggle) toggle.onValueChanged.AddPersistentListener(action);
            else (go.GetComponent<Button>() ?? go.AddComponent<Button>()).onClick.AddListener(action);
        }

        /// <summary>"Type.field.field" (or "path.Type.field"): a UnityEvent field, made (with the objects holding it) when null.</summary>
        static object EventField(GameObject root, Dictionary<string, GameObject> objects, string target)
        {
            string[] names = target.Split('.');
            object owner = Owner(root, objects, names, out int next);
            for (int i = next; i < names.Length; i++)
            {
                FieldInfo f = owner.GetType().GetField(names[i]);
                PropertyInfo p = f == null ? owner.GetType().GetProperty(names[i]) : null; // an engine event property (onEndEdit)
                if (p != null) { owner = p.GetValue(owner); continue; }
                if (f == null) throw new ArgumentException("scene: no field " + target);
                object inner = f.GetValue(owner) ?? Activator.CreateInstance(f.FieldType, true);
                f.SetValue(owner, inner);
                owner = inner;
            }
            return owner;
        }

        /// <summary>Fills the serialized fields left null in every project component under root.</summary>
        public static void Fill(GameObject root)
        {
            Queue<Component> work = new Queue<Component>(root.GetComponentsInChildren<Component>(true).Where(c => c.GetType().Assembly == game));
            HashSet<Component> done = new HashSet<Component>(ReferenceEqualityComparer.Instance);
            while (work.Count > 0)
            {
                Component c = work.Dequeue();
                if (!done.Add(c)) continue;
                FillObject(root, c, c.gameObject, work, 0);
            }
        }

        /// <summary>Fields the scene leaves empty ("= null"): Fill does not fill them.</summary>
        static readonly HashSet<(object, FieldInfo)> empty = new HashSet<(object, FieldInfo)>(new ByReference());

        /// <summary>Owners compared as objects, not by a project class's own Equals (which may read unset fields).</summary>
        sealed class ByReference : IEqualityComparer<(object, FieldInfo)>
        {
            public bool Equals((object, FieldInfo) a, (object, FieldInfo) b) => ReferenceEquals(a.Item1, b.Item1) && a.Item2 == b.Item2;
            public int GetHashCode((object, FieldInfo) k) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(k.Item1) ^ k.Item2.GetHashCode();
        }

        static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        static void FillObject(GameObject root, object owner, GameObject holder, Queue<Component> work, int depth)
        {
            for (Type t = owner.GetType(); t != null && t.Assembly == game; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f) || empty.Contains((owner, f))) continue;
                    object value = f.GetValue(owner);
                    if (value is UnityEngine.Object uo ? uo : value != null)
                    {
                        if (depth < 3 && value != null && !(value is UnityEngine.Object) && f.FieldType.IsClass && f.FieldType.Assembly == game && f.FieldType.IsSerializable)
                            FillObject(root, value, holder, work, depth + 1);
                        continue;
                    }
                    object made = Make(root, f.FieldType, f.Name, holder, work, depth);
                    if (made != null) f.SetValue(owner, made);
                }
        }

        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>
        {
            { typeof(Graphic), typeof(Image) }, { typeof(MaskableGraphic), typeof(Image) }, { typeof(Selectable), typeof(Button) },
            { typeof(TMP_Text), typeof(TextMeshProUGUI) }, { typeof(Transform), typeof(RectTransform) }, { typeof(Behaviour), typeof(Image) },
        };

        static object Make(GameObject root, Type type, string name, GameObject holder, Queue<Component> work, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type == typeof(GameObject)) return Child(holder, name, !Hidden(name));
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.Assembly == game)
                {
                    Component existing = holder.GetComponentInChildren(type, true);
                    if (!existing)
                    {
                        Component[] all = root.GetComponentsInChildren<Component>(true).Where(type.IsInstanceOfType).ToArray();
                        if (all.Length == 1) existing = all[0];
                    }
                    if (existing) return existing;
                    GameObject go = Child(holder, name, !(Hidden(name) || typeof(IntroPanel).IsAssignableFrom(type) || typeof(PlaceholderPanel).IsAssignableFrom(type) || typeof(SimplePanel).IsAssignableFrom(type)));
                    Component made = go.AddComponent(type);
                    work.Enqueue(made);
                    return made;
                }
                Type use = concrete.TryGetValue(type, out Type k) ? k : type;
                if (use.IsAbstract) return null;
                GameObject child = Child(holder, name, true);
                if (typeof(Transform).IsAssignableFrom(use)) return child.transform;
                return child.GetComponent(use) ?? child.AddComponent(use);
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                if (type == typeof(TextAsset)) return new TextAsset("") { name = name };
                if (type == typeof(Sprite)) return Placeholder(name);
                ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
                if (ctor == null || type.IsAbstract) return null;
                UnityEngine.Object o = (UnityEngine.Object)ctor.Invoke(null);
                o.name = name;
                return o;
            }
            if (type.IsClass && !type.IsAbstract && (type.IsSerializable || typeof(UnityEventBase).IsAssignableFrom(type)) && depth < 3 && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object o = Activator.CreateInstance(type);
                if (type.Assembly == game) FillObject(root, o, holder, work, depth + 1);
                return o;
            }
            return null;
        }

        /// <summary>One blank sprite a name: the scene's lines that name the same sprite asset share it.</summary>
        static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        static Sprite Placeholder(string name)
        {
            if (sprites.TryGetValue(name, out Sprite known) && known) return known;
            Sprite sprite = Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), Vector2.zero, 100);
            sprite.name = name;
            return sprites[name] = sprite;
        }

        static bool Hidden(string name)
        {
            string n = name.ToLowerInvariant();
            return n.Contains("panel") || n.Contains("dialog") || n.Contains("popup") || n.Contains("screen");
        }

        static GameObject Child(GameObject holder, string name, bool active)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.SetActive(active);
            go.transform.SetParent(holder.transform, false);
            return go;
        }
    }

    /// <summary>A scene listener's fixed argument, kept on the control so that Instantiate's copy of the control
    /// calls with the copy's own objects.</summary>
    public class SceneCall : MonoBehaviour
    {
        public Func<object> target;
        public MethodInfo method;
        public object argument;
        public Type own;

        public void Call() => method.Invoke(method.IsStatic ? null : own != null ? GetComponent(own) : target(),
            method.GetParameters().Length == 0 ? null : new[] { argument });
    }
}
