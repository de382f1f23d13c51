// Unity's part for one peer: builds the game scene as Unity loads it (a GameObject with SpielManager,
// every [SerializeField] field filled with an object named after the field, prefabs with their
// scripts) and starts it; RunFrames plays the frames that Unity and Mirror would run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// (no comment)
/// </summary>
public class GameScene
{
    /// <summary>
    /// Selects SpielManager's private instance members, both its [SerializeField] fields and its
    /// Start method.
    /// </summary>
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    //Panel: was darin liegt
    private static readonly string[] layout =
    {
        "lobbyPanel nameInputFeld hostLobbyUI playerLobbyText playerLobbyItemHolder",
        "nameInputFeld nameInput",
        "hostLobbyUI boardItemHolder",
        "hostPanel hostBoardPanel hostQuestionPanel playerHostItemHolder",
        "hostBoardPanel hostBoardHolder",
        "hostQuestionPanel hostCategorieTxt hostWertTxt hostFrageTxt hostAntwortTXT hostQuestionImage hostLineupHolder showQuestionPanelBtn AllShowBtns decideCorrectness closeQuestionBtn endQuestionBtn",
        "AllShowBtns showQuestionTextBtn showQuestionImageBtn showNewLineupBtn playQuestionSoundBtns showAnswerImageBtn playAnswerSoundBtns",
        "playQuestionSoundBtns customQuestionAudio",
        "playAnswerSoundBtns customAnswerAudio",
        "playerPanel boardPanel questionPanel playerItemHolder",
        "boardPanel playerBoardHolder",
        "questionPanel categorieTxt wertTxt questionImage frageTxt antwortObj lineupHolder buzzer inputField",
        "antwortObj antwortTXT",
    };

    /// <summary>
    /// Make starts any object with one of these names inactive. The check goes by object name, so
    /// the givePointsBtn built inside each PlayerItemScript prefab starts hidden too.
    /// </summary>
    private static readonly string[] hidden = { "loadingScreen", "hostPanel", "playerPanel", "nameInputFeld", "questionPanel", "hostQuestionPanel", "givePointsBtn" };

    /// <summary>
    /// These fields get a GameObject holding the named script but no parent, so it stays outside
    /// the peer's tree and neither Find nor Show reaches it.
    /// </summary>
    private static readonly Dictionary<string, Type> prefabs = new Dictionary<string, Type>
    {
        ["playerLobbyItemPrefab"] = typeof(PlayerItemScript),
        ["playerItemPrefab"] = typeof(PlayerItemScript),
        ["playerHostItemPrefab"] = typeof(PlayerItemScript),
        ["boardItemPrefab"] = typeof(BoardItemScript),
        ["headerPrefab"] = typeof(HeaderButtonScript),
        ["questionPrefab"] = typeof(BoardButtonScript),
        ["lineupPrefab"] = typeof(TMP_Text),
    };

    public readonly SpielManager manager;
    /// <summary>
    /// Maps each [SerializeField] name of SpielManager to the value it was given: a GameObject, a
    /// Transform, a component or a boxed Color.
    /// </summary>
    public readonly Dictionary<string, object> fields = new Dictionary<string, object>();

    //der Host zuerst: dann verbindet sich jeder Spieler mit ihm, dann Start
    public GameScene(string name, bool host)
    {
        GameObject root = new GameObject(name);
        manager = root.AddComponent<SpielManager>();
        foreach (FieldInfo field in typeof(SpielManager).GetFields(Private).Where(f => f.IsDefined(typeof(SerializeField))))
        {
            object value;
            // A Color gets blue with alpha set to the count of fields filled so far over 100, e.g.
            // 0.03 after three. These distinct values let Name print the field's name.
            if (field.FieldType == typeof(Color)) value = new Color(0, 0, 1, fields.Count / 100f);
            else if (prefabs.TryGetValue(field.Name, out Type script)) value = ((Component)Make(field.Name, script, null)).gameObject;
            else value = Make(field.Name, field.FieldType, root.transform);
            fields[field.Name] = value;
            field.SetValue(manager, value);
        }
        foreach (string[] panel in layout.Select(l => l.Split(' ')))
        {
            // The first name of a layout line becomes the parent of the others. A name that no
            // field was filled with throws KeyNotFoundException.
            foreach (string child in panel.Skip(1)) Object(child).transform.SetParent(Object(panel[0]).transform);
        }
        // StartHost empties the connection list and the message queue, so the host scene must be
        // built before any player connects.
        if (host) NetworkServer.StartHost(manager);
        else NetworkServer.Connect(manager);
        // Start is private, so it is reached by reflection. It runs last, once fields, hierarchy
        // and connection are in place.
        typeof(SpielManager).GetMethod("Start", Private).Invoke(manager, null);
    }

    /// <summary>
    /// A Transform field gets a holder with a GridLayoutGroup. Any other type is added as a
    /// component, and each of its public GameObject or Component fields gets a child of that name
    /// by recursion. For example, a PlayerItemScript gets nameText, punkte, punkteInput, background
    /// and givePointsBtn.
    /// </summary>
    private static object Make(string name, Type type, Transform parent)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        gameObject.SetActive(!hidden.Contains(name));
        if (type == typeof(GameObject)) return gameObject;
        if (type == typeof(Transform))
        {
            gameObject.AddComponent<GridLayoutGroup>();
            return gameObject.transform;
        }
        Component component = gameObject.AddComponent(type);
        foreach (FieldInfo field in type.GetFields().Where(f => f.FieldType == typeof(GameObject) || f.FieldType.IsSubclassOf(typeof(Component))))
            field.SetValue(component, Make(field.Name, field.FieldType, gameObject.transform));
        return component;
    }

    /// <summary>
    /// Components and Transforms give their GameObject, while a Color field throws
    /// InvalidCastException.
    /// </summary>
    public GameObject Object(string field) => fields[field] as GameObject ?? ((Component)fields[field]).gameObject;

    //board <name>, tile <collum> <row>, header <collum>; give, lock <i> und score <i> <punkte> auf der Punktetafel
    public void Click(params string[] words)
    {
        // i is words[1] when that is a number and 0 otherwise. For example, "score 2 150" puts 150
        // into the third player's punkteInput, and PunkteChanged sends it for sibling index 2.
        int.TryParse(words[1], out int i);
        // Players are found in playerHostItemHolder, so give, lock and score act on the host's
        // points table.
        PlayerItemScript Player() => ((Transform)fields["playerHostItemHolder"]).GetChild(i).GetComponent<PlayerItemScript>();
        switch (words[0])
        {
            // First throws InvalidOperationException when nothing matches, which Program answers
            // with the usage text.
            case "board": Find<BoardItemScript>(b => b.nameText.text == words[1]).Click(); break;
            case "tile": Find<BoardButtonScript>(b => b.collum == i && b.row == int.Parse(words[2])).Click(); break;
            case "header": Find<HeaderButtonScript>(h => h.collum == i).Click(); break;
            case "give": Player().GivePoints(); break;
            case "lock": Player().LockBuzzer(); break;
            case "score": Player().punkteInput.text = words[2]; Player().PunkteChanged(); break;
            default: throw new FormatException();
        }
    }

    /// <summary>
    /// Only objects under this peer's root are searched, so the detached prefabs never match.
    /// </summary>
    private T Find<T>(Func<T, bool> match) => All(manager.transform).Select(t => t.GetComponent<T>()).First(c => c != null && match(c));

    private static IEnumerable<Transform> All(Transform t) => Enumerable.Range(0, t.childCount).SelectMany(i => All(t.GetChild(i))).Prepend(t);

    //was aktiv ist, mit Texten, Farben (nach den Farbfeldern benannt) und Bildgrößen
    public void Show() => Print(manager.transform, "");

    /// <summary>
    /// An inactive object is skipped with its whole subtree, and each level is indented two more
    /// spaces.
    /// </summary>
    private void Print(Transform t, string indent)
    {
        if (!t.gameObject.activeSelf) return;
        string line = indent + t.gameObject.name;
        if (t.GetComponent<TMP_Text>() is TMP_Text text) line += " \"" + text.text + "\"" + Name(text.color);
        if (t.GetComponent<TMP_InputField>() is TMP_InputField input) line += " [" + input.text + "]";
        if (t.GetComponent<Image>() is Image image) line += Name(image.color);
        if (t.GetComponent<RawImage>()?.texture is Texture2D texture)
            line += " " + texture.width + "x" + texture.height + " shown " + ((RectTransform)t).sizeDelta;
        Console.WriteLine(line);
        for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), indent + "  ");
    }

    /// <summary>
    /// White, black and red are named outright. Any other color shows as the first field equal to
    /// it, or as nothing, and the unique alphas from the constructor make the Color fields match.
    /// </summary>
    private string Name(Color color) =>
        color == Color.white ? " white" : color == Color.black ? " black" : color == Color.red ? " red"
        : fields.Where(f => f.Value.Equals(color)).Select(f => " " + f.Key).FirstOrDefault() ?? "";

    /// <summary>
    /// Runs the queued messages, then one step of each coroutine. It sleeps 5 ms only when
    /// coroutines ran but no message came, e.g. while a WaitForSeconds counts down.
    /// </summary>
    public static bool Frame()
    {
        bool delivered = NetworkServer.Deliver();
        bool coroutines = MonoBehaviour.Frame();
        if (coroutines && !delivered) Thread.Sleep(5);
        return coroutines || delivered;
    }

    public static void RunFrames()
    {
        // Returns once a frame has neither messages nor coroutines, so a coroutine that never ends
        // keeps it looping.
        while (Frame()) { }
    }
}
