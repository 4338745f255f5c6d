// The engine's part of the game's scenes, written in code. Each builder creates, inactive, the
// objects and links a Unity scene would hold, fills the serialized references left unset with blank
// placeholders (art is blank), then activates them. Objects are named after their component.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

/// <summary>
/// Builds each scene in code and keeps per-build state in its static fields. _roots, _prefabs and
/// _levels are reset or replaced on every Build, so they only ever describe the scene built most
/// recently.
/// </summary>
public static class Scenes
{
    /// <summary>Roots of the scene being built, activated in this order.</summary>
    static readonly List<GameObject> _roots = new List<GameObject>();
    /// <summary>
    /// Inactive holder for the objects used as prefabs: the friend module, the friend avatar and
    /// the tutorial. It is walked and filled along with the roots but never activated.
    /// </summary>
    static Transform _prefabs;
    /// <summary>
    /// The LevelManager made in BuildCommon. BuildBedroom reads its chapter list and names to size
    /// the chapter and map windows, which works only because Build runs BuildCommon before the
    /// scene builder.
    /// </summary>
    static LevelManager _levels;

    public static void Register()
    {
        // Each entry wraps its builder in Build, so every scene also gets the common managers,
        // camera, event system and CommonUI.
        Engine.scenes["Bedroom"] = () => Build(BuildBedroom);
        Engine.scenes["Levels"] = () => Build(BuildLevels);
        Engine.scenes["QRScan"] = () => Build(BuildQRScan);
    }

    static void Build(Action scene)
    {
        // Cleared first so that the fill and activation below touch only this scene's roots.
        _roots.Clear();
        // Prefabs live under an inactive holder, so only their copies wake.
        _prefabs = new GameObject("Prefabs").transform;
        _prefabs.gameObject.SetActive(false);
        BuildCommon();
        scene();
        // The whole list is collected before any Fill runs, so placeholder children created while
        // filling are not walked again. Only MonoBehaviours from the game's own assembly (the one
        // holding CommonUI) are filled, so engine components such as EventSystem or ScrollRect
        // keep their defaults.
        foreach (Component c in _roots.Concat(new[] { _prefabs.gameObject }).SelectMany(Tree).SelectMany(g => g.GetComponents<MonoBehaviour>()).ToList())
            if (c.GetType().Assembly == typeof(CommonUI).Assembly) Fill(c);
        // Roots are activated in creation order: the common ones from BuildCommon first, then the
        // scene's own, with GameplayManager last in the Levels scene.
        foreach (GameObject root in _roots) root.SetActive(true);
    }

    #region Scenes
    /// <summary>The managers, the camera, the event system and CommonUI, in every scene.</summary>
    static void BuildCommon()
    {
        // Program looks this object up by the name EventSystem and ignores taps while its
        // EventSystem is disabled.
        Root<EventSystem>("EventSystem").gameObject.AddComponent<StandaloneInputModule>();
        Root<Camera>("Main Camera");

        LevelManager levels = _levels = Root<LevelManager>();
        string folder = Path.Combine(AppContext.BaseDirectory, "Levels");
        levels._chapterNames = File.ReadAllLines(Path.Combine(folder, "chapters.txt")).ToList();
        // Chapters are read as chapter0, chapter1 and so on until the first missing number, and
        // levels the same way within each chapter. With folders chapter0, chapter1 and chapter3,
        // only two chapters load. chapters.txt needs a line for each chapter, because BuildBedroom
        // indexes it by chapter number.
        for (int c = 0; Directory.Exists(Path.Combine(folder, "chapter" + c)); c++)
        {
            var chapter = new LevelManager.Levels();
            for (int l = 0; File.Exists(Path.Combine(folder, "chapter" + c, "level" + l + ".json")); l++)
                chapter._levels.Add(new TextAsset(File.ReadAllText(Path.Combine(folder, "chapter" + c, "level" + l + ".json"))) { name = "level" + l });
            levels._chapters.Add(chapter);
        }

        Root<PlayerManager>();
        Root<Common>();
        Root<AudioManager>();
        DialogueManager dialogue = Root<DialogueManager>();
        // One entry per Character, each with one sprite per Emotion in the enum's order. That is
        // the order GetCharacterSprite relies on when it indexes by (int)emotion.
        foreach (DialogueManager.Character character in Enum.GetValues(typeof(DialogueManager.Character)))
            dialogue._characters.Add(new DialogueManager.CharacterDialogue
            {
                character = character,
                font = new Font { name = character + " font" },
                emotions = Enum.GetNames(typeof(DialogueManager.Emotion)).Select(e => new Sprite { name = character + " " + e }).ToArray(),
            });
        Root<LivesManager>();
        Root<IAPManager>();
        Root<AdsManager>();
        Root<ScenePreloader>();
        SceneLoadManager load = Root<SceneLoadManager>();
        load.loadSeconds = 1f;
        // posEndLoad is private, so it is set by reflection. If the field is renamed, GetField
        // returns null and this line throws when the scene is built.
        typeof(SceneLoadManager).GetField("posEndLoad", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(load, new Vector3(0, Screen.height, 0));
        Root<EffectsManager>();
        Root<PurchaseFX>();

        IncentiveManager incentive = Root<IncentiveManager>();
        incentive._container = Child(incentive, "_container", false);
        incentive._txtTimer = Child<Text>(incentive._container, "_txtTimer");

        // Fields set by hand here are already non-null when Build fills CommonUI, so Fill leaves
        // them alone. The arrays are created at their full lengths but with empty slots.
        CommonUI ui = Root<CommonUI>();
        ui._consumersBar = Child(ui, "_consumersBar", true);
        ui._consumerGummies = Child<Text>(ui._consumersBar, "_consumerGummies");
        ui._consumerLives = Child<Text>(ui._consumersBar, "_consumerLives");
        ui._consumerLivesDropdown = Child(ui._consumersBar, "_consumerLivesDropdown", false);
        ui._consumerLivesTimer = Child<Text>(ui._consumerLivesDropdown, "_consumerLivesTimer");
        ui._rewardPrompt = Child<UIRewards>(ui, "_rewardPrompt");
        ui._resultStars = new Image[3];
        ui._levelInfoStars = new Image[3];
        ui._powerupCosts = new Text[4];
        ui._powerupQuants = new Text[4];
        ui._powerupSingularContainer = Child(ui, "_powerupSingularContainer", false);
        // These containers are filled here, before Build's pass, so they exist for the
        // placeholders made next. For example, _levelInfoSkipContainer starts with
        // _levelInfoPromp's stem _levelInfo, so it is then made under _levelInfoPromp.
        foreach (string container in new[] { "_respawnPrompt", "_levelInfoPromp", "_livesContainer" }) Fill(ui, container);
        foreach (string container in new[] { "_respawnSkipContainer", "_respawnAdvertContainer", "_levelInfoSkipContainer", "_livesAdvertContainer" })
        {
            Fill(ui, container);
            // GetField with only a name finds public fields, so these four must stay public.
            var slider = (GameObject)typeof(CommonUI).GetField(container).GetValue(ui);
            // The placeholder starts hidden; it is shown here and given a hidden Button child.
            slider.SetActive(true);
            Child(slider, "Button", false);
        }

        ui._ConversationContainer = Child(ui, "_ConversationContainer", false);
        ui.dialogueBox = Child(ui._ConversationContainer, "dialogueBox", true);
        ui._dialogueName = Child<Text>(ui.dialogueBox, "_dialogueName");
        ui._dialogueText = Child<Text>(ui.dialogueBox, "_dialogueText");
        ui.iconLeft = Child<Image>(ui._ConversationContainer, "iconLeft");
        ui.iconRight = Child<Image>(ui._ConversationContainer, "iconRight");

        // The shop's and the starter pack's store buttons, their purchases wired to CommonUI.
        ui._shopContainer = Child(ui, "_shopContainer", false);
        ui._shopQuantities = new Text[6];
        // Seven packs, a to g, each button using its own name as the product id, such as
        // gummies_c.
        foreach (char pack in "abcdefg")
        {
            IAPButton button = Child<IAPButton>(ui._shopContainer, "gummies_" + pack);
            button.productId = button.name;
            button.onPurchaseComplete = ui.OnCallback_Shop_OnPurchaseComplete;
            button.onPurchaseFailed = ui.OnCallback_Shop_OnPurcahseFailed;
            // _shopQuantities holds six texts, so pack g gets no quantity. For pack c the index is
            // 'c' - 'a' = 2.
            if (pack < 'g') ui._shopQuantities[pack - 'a'] = Child<Text>(button, "_quantity");
        }
        ui._starterPackContainer = Child(ui, "_starterPackContainer", false);
        ui._iapButton = new IAPButton[2];
        ui._starterPackQuantities = new Text[2];
        ui._starterPackWorth = new Text[2];
        for (int i = 0; i < 2; i++)
        {
            IAPButton button = ui._iapButton[i] = Child<IAPButton>(ui._starterPackContainer, "starterpack_" + "ab"[i]);
            button.productId = button.name;
            button.onPurchaseComplete = ui.OnCallback_Incentives_OnPurchaseComplete;
            button.onPurchaseFailed = ui.OnCallback_Incentives_OnPurcahseFailed;
            ui._starterPackQuantities[i] = Child<Text>(button, "_quantity");
            ui._starterPackWorth[i] = Child<Text>(button, "_worth");
            ui._starterPackWorth[i].text = "--";
        }

        // Filled by hand so that _socialContainer exists before _socialFriends is made as its
        // child.
        Fill(ui, "_socialContainer");
        ui._socialFriends = Child(ui._socialContainer, "_socialFriends", false);
        FriendsPopulator friends = ui._socialFriends.AddComponent<FriendsPopulator>();
        friends._container = Child(friends, "List", true).transform;
        // The friend template lives under _prefabs and is handed to the populator as a GameObject.
        FriendModule friend = Child<FriendModule>(_prefabs, "FriendModule");
        friends._prefab = friend.gameObject;
    }

    static void BuildBedroom()
    {
        Root<SocialManager>();
        Root<UIProgression>();
        Root<QRSequence>();
        Root<SceneChangeTest>();

        LevelMenuUIScripts menu = Root<LevelMenuUIScripts>();
        menu.MenuPanels.Add(Child(menu, "MenuPanel", true).transform);
        Transform levelPanel = Child(menu, "LevelPanel", false).transform;
        menu.MenuPanels.Add(levelPanel);
        Child<Text>(levelPanel, "Level Text");
        Child(levelPanel, "PrevLevel", true);
        Child(levelPanel, "NextLevel", true);

        BedroomUI bedroom = Root<BedroomUI>();
        bedroom._mainWindow = Child(bedroom, "_mainWindow", true);
        bedroom._tianaSitting = Child(bedroom, "_tianaSitting", true);
        bedroom._btnBack = Child(bedroom, "_btnBack", false);

        // The chapter window: a scroll view whose centre ScrollSnap spotlights.
        bedroom._chapterSelectWindow = Child(bedroom, "_chapterSelectWindow", false);
        bedroom._chapterRect = Child<ScrollRect>(bedroom._chapterSelectWindow, "_chapterRect");
        bedroom._chapterRect.content = (RectTransform)Child(bedroom._chapterRect, "Content", true).transform;
        ScrollSnap snap = bedroom._chapterRect.gameObject.AddComponent<ScrollSnap>();
        int chapters = _levels._chapters.Count;
        // One snap target per chapter, in chapter order, so _Bttn[c] is chapter c's button.
        snap._Bttn = new RectTransform[chapters];
        for (int c = 0; c < chapters; c++)
        {
            ChapterSelectionButton button = Child<ChapterSelectionButton>(bedroom._chapterRect.content, "Chapter" + c);
            button.gameObject.AddComponent<Image>().sprite = new Sprite { name = "Chapter" + c };
            // Buttons sit 300 units apart along x, so chapter 2 is at 600; the drag command moves
            // the Content along x across them.
            button.transform.localPosition = new Vector3(c * 300, 0, 0);
            button._chapter = c;
            button._scroll = bedroom._chapterRect;
            snap._Bttn[c] = (RectTransform)button.transform;
        }

        // The level window: one map per chapter, a pedestal per level and two more.
        bedroom._levelSelectWindow = Child(bedroom, "_levelSelectWindow", false);
        bedroom._levelRect = Child<ScrollRect>(bedroom._levelSelectWindow, "_levelRect");
        Image background = Child<Image>(bedroom._levelSelectWindow, "Background");
        Transform maps = Child(bedroom._levelRect, "Maps", true).transform;
        // The avatar template is built under the inactive _prefabs holder and handed to every
        // map's SocialChapter.
        GameObject avatar = Child(_prefabs, "FriendAvatar", true);
        avatar.AddComponent<AvatarBox>()._graphic = Child(avatar, "_graphic", true);
        Child<Image>(avatar, "_image");
        Child(avatar, "_multipleIndicator", false);
        for (int c = 0; c < chapters; c++)
        {
            LevelMap map = Child<LevelMap>(maps, "Map" + c);
            map.gameObject.SetActive(false);
            map._chapter = c;
            map._backgroundShared = background;
            map._scroll = bedroom._levelRect;
            map._mapConversation = new DialogueManager.Conversation();
            // The greeting takes the chapter's name from line c of chapters.txt.
            map._mapConversation.Interactions.Add(new DialogueManager.Interaction { Character = DialogueManager.Character.Tiana, text = "Welcome to " + _levels._chapterNames[c] + "!", emotion = DialogueManager.Emotion.Happy });
            map._mapConversation.Interactions.Add(new DialogueManager.Interaction { Character = DialogueManager.Character.Mr_Fox, text = "Let's pop some bubbles!", emotion = DialogueManager.Emotion.Surprised });
            map.gameObject.AddComponent<SocialChapter>().FriendAvatarPrefab = avatar;
            // Each map gets twelve pedestals, however many level files the chapter's folder holds.
            for (int l = 0; l < 12; l++)
            {
                LevelSelectionButton level = Child<LevelSelectionButton>(map, "Level" + l);
                // Pedestals stand 150 units apart up the map, so level 11 is at 1650.
                level.transform.localPosition = new Vector3(0, l * 150, 0);
                level.chapterNumber = c;
                level.levelNumber = l;
                // The scroll position runs from 0 at the first pedestal to 1 at the twelfth; level
                // 5 gets 5/11, about 0.45.
                level._scrollLocation = l / 11f;
                level.stars = new List<Image>();
                for (int s = 0; s < 3; s++)
                {
                    Image star = Child<Image>(level, "Star" + s);
                    star.gameObject.AddComponent<OnEnableFX>().enabled = false;
                    level.stars.Add(star);
                }
                level._chest = Child<Image>(level, "_chest").gameObject;
                map._pedestals.Add(level);
            }
            bedroom.chapters.Add((RectTransform)map.transform);
        }
    }

    static void BuildLevels()
    {
        Root<GeneralScript>();
        Root<InGameGrid>();
        Root<SpawnScript>();
        Root<EndLevelMenuScript>();
        Root<FoamScript>();
        Root<EffectsUI>();
        Root<PowerupUI>();
        Root<ShopHandler>();

        // The first level's tutorial, loaded from Resources by name.
        TutorialModule tutorial = Child<TutorialModule>(_prefabs, "AimShoot");
        tutorial._pages = new[] { Child(tutorial, "A", true), Child(tutorial, "B", true) };
        Child<Text>(tutorial._pages[0], "Text").text = "Drag to aim, let go to shoot.";
        Child<Text>(tutorial._pages[1], "Text").text = "Match three of a colour to pop them.";
        VideoPlayer video = Child<VideoPlayer>(tutorial._pages[0], "VIDEO");
        video.clip = new VideoClip { name = "AimShoot" };
        video.gameObject.AddComponent<RawImage>();
        video = Child<VideoPlayer>(tutorial._pages[1], "VIDEO");
        video.clip = new VideoClip { name = "MatchThree" };
        video.gameObject.AddComponent<RawImage>();
        Resources.registry["Tutorials/AimShoot"] = tutorial.gameObject;

        TutorialManager tutorials = Root<TutorialManager>();
        tutorials._aimShoot = "AimShoot";
        // The NextButton starts hidden, and _button is its Label text rather than the button
        // object.
        tutorials._button = Child<Text>(Child(tutorials, "NextButton", false), "Label");

        Root<GameplayManager>();
    }

    static void BuildQRScan()
    {
        // The QR controller is a separate root, made here so QRManager is linked to it before
        // activation.
        Root<QRManager>().e_qrController = Root<QRCodeDecodeController>();
    }
    #endregion

    #region Objects
    /// <summary>A root object named after its component, inactive until the scene is activated.</summary>
    public static T Root<T>(string name = null) where T : Component
    {
        // Without a name, the object takes the component's type name, such as LevelManager or
        // CommonUI.
        var go = new GameObject(name ?? typeof(T).Name);
        // Deactivated before the component is added, so the component does not wake until Build
        // activates the root.
        go.SetActive(false);
        _roots.Add(go);
        return go.AddComponent<T>();
    }

    static GameObject Child(Object parent, string name, bool active)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        // parent must be a GameObject or a Component, otherwise the cast throws. Passing false
        // keeps the new child's local position, rotation and scale as they were.
        go.transform.SetParent(parent is GameObject g ? g.transform : ((Component)parent).transform, false);
        return go;
    }

    static T Child<T>(Object parent, string name) where T : Component
    {
        GameObject go = Child(parent, name, true);
        // A Transform request returns the one the object already has, since a GameObject cannot
        // hold a second.
        return typeof(Transform).IsAssignableFrom(typeof(T)) ? (T)(Component)go.transform : go.AddComponent<T>();
    }

    static IEnumerable<GameObject> Tree(GameObject root)
    {
        // Depth first, each object before its children, evaluated lazily as it is enumerated.
        return new[] { root }.Concat(root.transform.Cast<Transform>().SelectMany(t => Tree(t.gameObject)));
    }
    #endregion

    #region Placeholders
    /// <summary>Fills a script's unset serialized references with blank placeholders, containers first.</summary>
    public static void Fill(Component script)
    {
        // GameObject fields are filled first so container objects exist when Container places the
        // rest. OrderBy is stable, so the remaining fields keep the order Serialized yields them
        // in.
        foreach (FieldInfo f in Serialized(script.GetType()).OrderBy(f => f.FieldType == typeof(GameObject) ? 0 : 1)) Fill(script, f.Name);
    }

    /// <summary>
    /// A placeholder for one field: a child object named after it, under the container field
    /// (…Prompt, …Container, …Window) whose stem starts the name, else under the script. Objects
    /// start hidden, components shown; assets are blank; arrays get their empty slots filled.
    /// </summary>
    static void Fill(Component script, string field)
    {
        FieldInfo f = script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        Type type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
        // Only types from UnityEngine.Object's assembly, plus GameObject, get placeholders; plain
        // values and other types are left as they are.
        if (!typeof(Object).IsAssignableFrom(type) || (type.Assembly != typeof(Object).Assembly && type != typeof(GameObject))) return;
        // Anything deriving from MonoBehaviour is skipped, so such references must be set by the
        // builders above.
        if (typeof(MonoBehaviour).IsAssignableFrom(type)) return;
        Object parent = Container(script, field);
        if (f.FieldType.IsArray)
        {
            // A null array becomes an empty one, so afterwards it is non-null but gets no
            // placeholders. Slots are named with the field name followed by the index.
            var array = (Array)f.GetValue(script) ?? Array.CreateInstance(type, 0);
            for (int i = 0; i < array.Length; i++)
                if (array.GetValue(i) == null) array.SetValue(Placeholder(type, parent, field + i), i);
            f.SetValue(script, array);
        }
        else if ((Object)f.GetValue(script) == null) f.SetValue(script, Placeholder(type, parent, field));
    }

    static Object Placeholder(Type type, Object parent, string name)
    {
        if (type == typeof(GameObject)) return Child(parent, name, false);
        // Texture2D is made with an explicit 64 by 64 size. Other assets go through Activator,
        // which needs a public parameterless constructor and throws without one.
        if (type == typeof(Texture2D)) return new Texture2D(64, 64) { name = name };
        if (!typeof(Component).IsAssignableFrom(type))
        {
            var asset = (Object)Activator.CreateInstance(type);
            asset.name = name;
            return asset;
        }
        GameObject go = Child(parent, name, true);
        return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
    }

    static Object Container(Component script, string field)
    {
        // Promp is listed beside Prompt so a field spelt _levelInfoPromp also counts as a
        // container.
        string[] suffixes = { "Prompt", "Promp", "Container", "Window" };
        // A container's stem is its name minus the suffix, and the longest matching stem wins. For
        // _respawnSkipContainer, _respawnPrompt matches with stem _respawn. A field named
        // _levelInfoSkipText would match both _levelInfoPromp and _levelInfoSkipContainer, and
        // would go under the latter.
        var containers = from f in Serialized(script.GetType())
                         where f.FieldType == typeof(GameObject) && f.Name != field
                         from s in suffixes
                         where f.Name.EndsWith(s) && field.StartsWith(f.Name.Substring(0, f.Name.Length - s.Length))
                         orderby f.Name.Length - s.Length descending
                         select (GameObject)f.GetValue(script);
        // Containers whose field is still null are passed over; if none are left, the script
        // itself becomes the parent.
        return containers.FirstOrDefault(g => g != null) ?? (Object)script;
    }

    static IEnumerable<FieldInfo> Serialized(Type type)
    {
        // Walks from the script's own type up to, but not including, MonoBehaviour, so the type
        // must derive from it or the loop runs past object and fails. Derived fields come before
        // base ones.
        for (; type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (f.IsPublic || f.IsDefined(typeof(SerializeField))) yield return f;
    }
    #endregion
}
