// The host's part, as Unity and the lobby would do it: builds a scene's objects as the scene file holds them,
// runs Awake, Start and the frames, and carries out a person's input lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Scene
{
    /// <summary>
    /// Holds one name-to-object map per built peer, in build order. In a game, index 0 is the host
    /// and index n + 1 is client n, which is the index Find and Do take.
    /// </summary>
    public readonly List<Dictionary<string, GameObject>> peers = new List<Dictionary<string, GameObject>>();
    private readonly bool game;
    /// <summary>
    /// named, scripts, prefabTypes and prefabs all describe the peer that Build made last. Hide and
    /// Nest look names up only in named, so they must run right after that peer's Build.
    /// </summary>
    private Dictionary<string, GameObject> named;
    private Dictionary<Type, Component> scripts;
    private Dictionary<string, Type> prefabTypes;
    private Transform prefabs;

    private Scene(bool _game) { game = _game; }

    public static Scene Editor()
    {
        var scene = new Scene(false);
        Engine.LoadScene(() =>
        {
            // Editor mode builds a single peer. The dictionary maps each prefab field name to the
            // component type its prefab object is given.
            var n = scene.Build(new Dictionary<string, Type> { ["boardItemPref"] = typeof(BoardItemScript), ["headerPrefab"] = typeof(HeaderButtonScript),
                ["questionPrefab"] = typeof(BoardButtonScript), ["lineupPrefab"] = typeof(LineUpItemScript), ["duelPrefab"] = typeof(DuelItemScript),
                ["duelAnswerPrefab"] = typeof(DuelAntwortItemScript) }, typeof(CreateScript), typeof(AudioHandler));
            var createScript = n["CreateScript"].GetComponent<CreateScript>();
            n["boardHolder"].AddComponent<GridLayoutGroup>();
            new GameObject("duelHeader").transform.SetParent(n["duelHolder"].transform);
            var typeDropdown = n["typeDropdown"].GetComponent<TMP_Dropdown>();
            // Options are the QuestionType names in enum order, so the selected option index
            // equals the enum value.
            typeDropdown.AddOptions(Enum.GetNames(typeof(QuestionType)).Select(t => new TMP_Dropdown.OptionData(t)).ToList());
            typeDropdown.onValueChanged.AddListener(createScript.ChangeQuestionType);
            n["duelCollumDropdown"].GetComponent<TMP_Dropdown>().onValueChanged.AddListener(createScript.ChangeDuelCollum);
            n["duelRowDropdown"].GetComponent<TMP_Dropdown>().onValueChanged.AddListener(createScript.ChangeDuelRow);
            scene.Nest("pickLocationPanel", "pickLocationImage marker");
            scene.Nest("boardDelete", "boardDeleteTxt");
            scene.Nest("createUI", "nameInput collumsInput rowsInput");
            // Hidden objects, and everything under them, are skipped by show.
            scene.Hide("boardPanel standardSettingsPanel questionEditPanel duelPanel categorieNamePanel settingsPanel loadingScreen boardDelete deleteDuelObj pickLocationPanel");
        });
        Engine.Frame();
        return scene;
    }

    public static Scene Game(string _board, int _players)
    {
        var scene = new Scene(true);
        NetworkPeer.Reset();
        Engine.LoadScene(() =>
        {
            // The loop runs _players + 1 times: p 0 builds the host and each later p builds a
            // client, so peers ends up as the host followed by the clients in order.
            for (int p = 0; p <= _players; p++)
            {
                // building names the peer under construction only while its objects are made, and
                // is set back to null after the loop.
                NetworkPeer.building = p == 0 ? NetworkPeer.host : new NetworkPeer(false);
                if (p > 0) { NetworkPeer.clients.Add(NetworkPeer.building); }
                var n = scene.Build(new Dictionary<string, Type> { ["headerPrefab"] = typeof(TMP_Text), ["questionPrefab"] = typeof(BoardButtonScript),
                    ["lineupPrefab"] = typeof(TMP_Text), ["markerPrefab"] = typeof(Image), ["playerItemPrefab"] = typeof(Image) },
                    typeof(GameHandler), typeof(PlayerHandler), typeof(BoardHandler), typeof(QuestionHandler), typeof(AudioHandler));
                // The three texts must be added in this order, because PlayerHandler.SetUp reads
                // the name, points and answer texts as children 0, 1 and 2 of each player item.
                foreach (string text in new[] { "name", "punkte", "antwort" }) scene.Child(text, n["playerItemPrefab"].transform).AddComponent<TMP_Text>();
                scene.Nest("questionPanel", "host client");
                scene.Nest("host_AnswerObj", "host_AnswerText");
                scene.Nest("client_AnswerObj", "client_AnswerTxt");
                scene.Nest("allShowBtns", "showQuestionTextBtn showAnswerTextBtn showQuestionImageBtn showAnswerImageBtn hideImageBtn showNextLineupBtn showCoordsBtn " +
                    "questionAudioBtn answerAudioBtn stopAudioBtn customQuestionAudioInput customAnswerAudioInput");
                n["BoardHandler"].transform.SetParent(n["boardPanel"].transform);
                var hostImage = (RectTransform)n["host_Image"].transform;
                hostImage.SetParent(n["host_ImageContainer"].transform);
                hostImage.anchorMin = new Vector2(0, 0);
                hostImage.anchorMax = new Vector2(1, 1);
                var questionHandler = n["QuestionHandler"].GetComponent<QuestionHandler>();
                // The client image object is detached and its name now points at the container.
                // The container's new RawImage is written into QuestionHandler's private
                // client_Image field by reflection, so commands addressed to client_Image reach
                // the container.
                n["client_Image"].transform.SetParent(null);
                n["client_Image"] = n["client_ImageContainer"];
                typeof(QuestionHandler).GetField("client_Image", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(questionHandler, n["client_Image"].AddComponent<RawImage>());
                var guessInput = n["guessInput"].GetComponent<TMP_InputField>();
                guessInput.onValueChanged.AddListener(_ => questionHandler.ChangeTextFieldInput());
                guessInput.onSelect.AddListener(_ => questionHandler.SelectInput(true));
                guessInput.onDeselect.AddListener(_ => questionHandler.SelectInput(false));
                // "host" and "client" are the group objects Fill makes for fields under those
                // headers. Each peer hides the other role's group, so the host sees only host
                // controls and clients see only client controls.
                scene.Hide((p == 0 ? "client" : "host") + " questionPanel loadingScreen hostLoadingScreen loadingBar correctnessDeciderPanel host_TimerSlider client_TimerSlider");
            }
            NetworkPeer.building = null;
        });
        // StartUp runs from the last client down to the host, with id p - 1, so the host gets -1
        // and the first client gets 0. The host goes last, after every client already has its
        // player count and id.
        for (int p = _players; p >= 0; p--) scene.peers[p]["GameHandler"].GetComponent<GameHandler>().StartUp(_board, _players, p - 1);
        Engine.Frame();
        return scene;
    }

    /// <summary>
    /// Makes three passes over the scripts: every object first, then every component, then the
    /// fields. This lets a field of one script refer to a script built after it, because Make hands
    /// out entries already in scripts.
    /// </summary>
    private Dictionary<string, GameObject> Build(Dictionary<string, Type> _prefabTypes, params Type[] _scripts)
    {
        named = new Dictionary<string, GameObject>();
        scripts = new Dictionary<Type, Component>();
        prefabTypes = _prefabTypes;
        var root = new GameObject("Scene");
        named["Scene"] = root;
        prefabs = Child("prefabs", root.transform).transform;
        // The prefabs holder is inactive, so the prefab objects made under it never appear in
        // show.
        prefabs.gameObject.SetActive(false);
        foreach (Type t in _scripts) named[t.Name] = Child(t.Name, root.transform);
        foreach (Type t in _scripts) scripts[t] = named[t.Name].AddComponent(t);
        foreach (Type t in _scripts) Fill(scripts[t], true);
        peers.Add(named);
        return named;
    }

    private GameObject Child(string _name, Transform _parent)
    {
        var go = new GameObject(_name);
        go.transform.SetParent(_parent);
        return go;
    }

    private void Hide(string _names)
    {
        foreach (string name in _names.Split(' ')) named[name].SetActive(false);
    }

    private void Nest(string _parent, string _names)
    {
        foreach (string name in _names.Split(' ')) named[name].transform.SetParent(named[_parent].transform);
    }

    private void Fill(Component _component, bool _register)
    {
        Transform parent = _component.transform;
        foreach (FieldInfo f in _component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            // Only the fields the Unity inspector would set are filled: public or marked
            // SerializeField, and not readonly.
            if (f.IsInitOnly || !f.IsPublic && !f.IsDefined(typeof(SerializeField))) { continue; }
            // A header changes where this and later fields are created, until another header
            // changes it again. The header text becomes a key by lowering its first letter and
            // dropping spaces, so "Host" gives "host". When registering, an existing object of
            // that name becomes the parent; otherwise a Host or Client header gets a new group
            // object under the component.
            foreach (HeaderAttribute h in f.GetCustomAttributes<HeaderAttribute>())
            {
                string group = char.ToLower(h.header[0]) + h.header.Substring(1).Replace(" ", "");
                if (named.TryGetValue(group, out GameObject panel) && _register) { parent = panel.transform; }
                else if (h.header == "Host" || h.header == "Client") { parent = (named[group] = Child(group, _component.transform)).transform; }
            }
            object value = Make(f.FieldType, f.Name, parent, _register);
            // null means Make has no value for this type, so the field keeps its initializer, as
            // GameHandler's colours do.
            if (value == null) { continue; }
            f.SetValue(_component, value);
            // TryAdd keeps the first object registered under a field name; later fields with the
            // same name do not replace it.
            if (_register && (value as GameObject ?? (value as Component)?.gameObject) is GameObject go) { named.TryAdd(f.Name, go); }
        }
    }

    private object Make(Type _type, string _name, Transform _parent, bool _register)
    {
        // A field typed as one of the scene's scripts gets that shared instance, but only at top
        // level; inside prefabs and nested components it stays unset.
        if (scripts.TryGetValue(_type, out Component script)) { return _register ? script : null; }
        if (_type.IsArray && _type.GetElementType().IsSubclassOf(typeof(UnityEngine.Object))) { return Array.CreateInstance(_type.GetElementType(), 0); }
        // Creates an empty clip: no samples, one channel, 44100 Hz.
        if (_type == typeof(AudioClip)) { return AudioClip.Create(_name, 0, 1, 44100, false); }
        // A prefab field gets an object under the inactive holder carrying the listed component,
        // filled without registering. Any direct child named einfuegenButton starts inactive.
        if (_type == typeof(GameObject) && prefabTypes.TryGetValue(_name, out Type prefab))
        {
            var go = Child(_name, prefabs);
            Fill(go.AddComponent(prefab), false);
            for (int i = 0; i < go.transform.childCount; i++)
            {
                if (go.transform.GetChild(i).gameObject.name == "einfuegenButton") { go.transform.GetChild(i).gameObject.SetActive(false); }
            }
            return go;
        }
        if (_type == typeof(GameObject)) { return Child(_name, _parent); }
        if (_type == typeof(Transform) || _type == typeof(RectTransform)) { return Child(_name, _parent).transform; }
        // Non-component types, such as Color and int fields, are left alone.
        if (!_type.IsSubclassOf(typeof(Component))) { return null; }
        // SettingsScript goes onto the settingsPanel object, which must already be in named by the
        // time this field is reached.
        if (_type == typeof(SettingsScript)) { return named["settingsPanel"].AddComponent(_type); }
        Component component = Child(_name, _parent).AddComponent(_type);
        // Components from the game's own assembly are filled in turn, so their own fields get
        // objects as well, all kept out of named.
        if (_type.Assembly == typeof(CreateScript).Assembly) { Fill(component, false); }
        return component;
    }

    /// <summary>
    /// A path is a registered name followed by child indexes, the same indexes that show prints.
    /// For example, "questionPanel/1/0" is the first child of the second child of questionPanel on
    /// the chosen peer.
    /// </summary>
    public GameObject Find(string _path, int _peer = 0)
    {
        string[] parts = _path.Split('/');
        GameObject go = peers[_peer].TryGetValue(parts[0], out var found) ? found : throw new ArgumentException("no object " + parts[0]);
        foreach (string index in parts.Skip(1)) go = go.transform.GetChild(int.Parse(index)).gameObject;
        return go;
    }

    // One line of input; false once the scene has ended.
    public bool Do(string _line)
    {
        string[] words = _line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) { return true; }
        int peer = 0;
        if (game)
        {
            // In a game the first word may pick the peer: "host" is peer 0 and a number n is peer
            // n + 1, so "0" is the first client. Any other first word is kept as the command and
            // goes to the host.
            peer = words[0] == "host" ? 0 : int.TryParse(words[0], out int player) ? player + 1 : -1;
            words = peer < 0 ? words : words.Skip(1).ToArray();
            peer = Math.Max(peer, 0);
        }
        switch (words[0])
        {
            case "mouse":
                Mouse.current.position.value = new Vector2(float.Parse(words[1]), float.Parse(words[2]));
                break;
            case "wait":
                // With a 0,02 step, "wait 0,5" runs 25 frames, plus the one frame that follows
                // every line.
                for (int i = 0; i < Math.Round(float.Parse(words[1]) / Time.fixedDeltaTime); i++) Engine.Frame();
                break;
            case "show":
                Show(Find(words.Length > 1 ? words[1] : "Scene", peer), 0, 0);
                break;
            default:
                // The default form is "object member arguments", e.g. "guessInput text 12".
                Invoke(Find(words[0], peer), words[1], words.Skip(2).ToArray());
                break;
        }
        // Every line ends with one frame. A scene-change request from that frame or from the
        // command ends the run and is cleared.
        Engine.Frame();
        if (SceneManager.requestedScene == null) { return true; }
        Console.WriteLine($"Scene {SceneManager.requestedScene} (the main menu) is not part of this code: the run ends here.");
        SceneManager.requestedScene = null;
        return false;
    }

    /// <summary>
    /// Components are tried in GetComponents order, and the first one with a matching method,
    /// property or field wins. A method matches when the argument count lies between its required
    /// and total parameter counts, and the one with the fewest parameters is taken. So
    /// "BoardHandler Click 1 2" picks Click(_info, clickId) with clickId 2, and reaching the
    /// two-value overload needs three arguments.
    /// </summary>
    private static void Invoke(GameObject _target, string _member, string[] _args)
    {
        foreach (Component c in _target.GetComponents<Component>())
        {
            MethodInfo method = c.GetType().GetMethods().Where(m => m.Name == _member && m.GetParameters().Count(p => !p.IsOptional) <= _args.Length && _args.Length <= m.GetParameters().Length)
                .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            if (method != null)
            {
                // Omitted optional parameters get their declared defaults.
                object[] values = method.GetParameters().Select((p, i) => i < _args.Length ? Parse(_args[i], p.ParameterType) : p.DefaultValue).ToArray();
                try { method.Invoke(c, values); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return;
            }
            PropertyInfo property = c.GetType().GetProperty(_member);
            FieldInfo field = c.GetType().GetField(_member);
            // Properties and fields take all remaining words joined back with spaces, which is how
            // a Color gets its several numbers.
            if (property != null) { property.SetValue(c, Parse(string.Join(' ', _args), property.PropertyType)); return; }
            if (field != null) { field.SetValue(c, Parse(string.Join(' ', _args), field.FieldType)); return; }
        }
        throw new ArgumentException($"{_target.name} has no {_member}");
    }

    private static object Parse(string _text, Type _type)
    {
        if (_type == typeof(string)) { return _text; }
        if (_type == typeof(Color))
        {
            // Takes three or four numbers; with three, alpha is 1, so "1 0,5 0" gives an opaque
            // orange.
            float[] c = _text.Split(' ').Select(float.Parse).ToArray();
            return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1);
        }
        return Convert.ChangeType(_text, _type, CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Prints a tree of active objects, indented two spaces per level. The bracketed number is the
    /// child index that Find paths use, and an inactive object hides its whole subtree.
    /// </summary>
    private static void Show(GameObject _go, int _index, int _depth)
    {
        if (!_go.activeSelf) { return; }
        string text = string.Join(", ", _go.GetComponents<Component>().Select(c => c.Describe()).Where(d => d != null));
        Vector3 pos = _go.transform.localPosition;
        // Only x and y are shown, rounded to at most two decimals.
        if (pos.x != 0 || pos.y != 0) { text += $" at ({pos.x:0.##}; {pos.y:0.##})"; }
        Console.WriteLine($"{new string(' ', _depth * 2)}[{_index}] {_go.name}{(text.Length > 0 ? ": " + text : "")}");
        for (int i = 0; i < _go.transform.childCount; i++) Show(_go.transform.GetChild(i).gameObject, i, _depth + 1);
    }
}
