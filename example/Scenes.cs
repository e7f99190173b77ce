// The engine host's part that scene files would do: builds the three scenes' objects and their
// prefabs in code, with the names, tags and wired fields that the scripts look up or bind, blank
// placeholder art and ten placeholder sound clips.
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Must run before the first LoadScene, since SwitchScene looks the name up in the stored
    /// builders; registering a name twice keeps only the later builder.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("HomeScene", BuildHome);
        // The lambdas defer BuildGame until the scene loads; T picks the scene script, and the
        // name is both the scene name and the root object's name.
        Engine.RegisterScene("GameScene", () => BuildGame<GameScene>("GameScene"));
        Engine.RegisterScene("GameSceneHelp", () => BuildGame<GameSceneHelp>("GameSceneHelp"));
    }

    static GameObject Node(string name, Transform parent, float x0, float y0, float x1, float y1, float width = 0, float height = 0)
    {
        // The constructor adds every new object to the scene roots, and SetParent moves it under
        // the parent, so a node with a null parent stays a root and one under a prefab leaves the
        // scene with it.
        var node = new GameObject(name);
        // With worldPositionStays false the anchors, size and position that Lay sets are kept as
        // given rather than recomputed to hold a world position.
        if (parent != null) node.transform.SetParent(parent, false);
        return Lay(node, x0, y0, x1, y1, width, height);
    }

    /// <summary>
    /// A prefab is kept out of the roots, so it is never awoken, updated or found by name or tag;
    /// only its clones from Instantiate take part in the scene.
    /// </summary>
    static GameObject Prefab(string name, float x0, float y0, float x1, float y1, float width = 0, float height = 0)
        => Lay(GameObject.Prefab(name), x0, y0, x1, y1, width, height);

    /// <summary>
    /// Anchors are fractions of the parent's rect, and sizeDelta is added to the span between them:
    /// anchors 0 to 1 with size 0 fill the parent, while equal anchors with 300 by 50 give a fixed
    /// 300 by 50 rect centred on that point, since the pivot stays at 0.5.
    /// </summary>
    static GameObject Lay(GameObject node, float x0, float y0, float x1, float y1, float width, float height)
    {
        node.transform.anchorMin = new Vector2(x0, y0);
        node.transform.anchorMax = new Vector2(x1, y1);
        node.transform.sizeDelta = new Vector2(width, height);
        return node;
    }

    static GameObject Label(string name, Transform parent, float x, float y, string text)
    {
        // A label sits on one anchor point with a fixed 300 by 50 rect, so its size does not
        // follow the parent's.
        var node = Node(name, parent, x, y, x, y, 300, 50);
        node.AddComponent<Text>().text = text;
        return node;
    }

    static GameObject Picture(string name, Transform parent, float x0, float y0, float x1, float y1, float width = 0, float height = 0)
    {
        var node = Node(name, parent, x0, y0, x1, y1, width, height);
        node.AddComponent<Image>();
        return node;
    }

    static GameObject Tap(string name, Transform parent, float x, float y, Object target, string method, object argument = null)
    {
        // A fixed 160 by 70 button at one anchor point; Host.Tap finds it by this name, and its
        // click calls the named method on target, with the argument when one is given.
        var node = Node(name, parent, x, y, x, y, 160, 70);
        node.AddComponent<Image>();
        node.AddComponent<Button>().onClick.AddPersistentListener(target, method, argument);
        return node;
    }

    static GameObject Sound()
    {
        var sound = Prefab("SoundHandle", 0, 0, 0, 0);
        // CloneTree copies the tag to each clone, so FindWithTag("Sound") can find only a clone
        // placed in the scene, never this prefab.
        sound.tag = "Sound";
        sound.AddComponent<AudioSource>();
        // The order of these ten names is the order of soundPlayList, so its indices follow this
        // list.
        string[] clips = { "MoveBoat", "Button", "NotSelect", "WinGame", "Hint", "SelectBoat", "Jump", "Heart1", "Heart2", "Heart3" };
        sound.AddComponent<HandleSound>().soundPlayList = System.Array.ConvertAll(clips, c => new AudioClip(c));
        return sound;
    }

    static GameObject Tip()
    {
        // Spans the full width on a line at 40% of the parent's height: anchors 0 to 1 in x with
        // size 0 give the parent's width, and equal anchors in y with size 80 give a height of 80.
        var tip = Prefab("GameTipLayer", 0, 0.4f, 1, 0.4f, 0, 80);
        Picture("Img_TipBg", tip.transform, 0, 0, 1, 1);
        // The text node is a child of the tip, so Instantiate remaps a clone's nodeTipText to the
        // clone's own label.
        tip.AddComponent<GameTipLayer>().nodeTipText = Label("Txt_Message", tip.transform, 0.5f, 0.5f, "");
        return tip;
    }

    static GameObject Shop(GameObject tip)
    {
        var shop = Prefab("ShopLayer", 0, 0, 1, 1);
        var layer = shop.AddComponent<ShopLayer>();
        Picture("Img_ShopBg", shop.transform, 0, 0, 1, 1);
        // The tip, and the load layer below, are separate prefabs outside the shop's hierarchy, so
        // Remap leaves a shop clone pointing at these same prefab objects.
        layer.gameShowTip = tip;
        var wait = Prefab("LoadLayer", 0, 0, 1, 1);
        wait.AddComponent<Image>();
        // The click of this full-screen button calls RemoveLoadLayer on the HandleLoad added to
        // the same object, so a tap anywhere over the load layer reaches it.
        wait.AddComponent<Button>().onClick.AddPersistentListener(wait.AddComponent<HandleLoad>(), "RemoveLoadLayer");
        Picture("Img_Spin", wait.transform, 0.5f, 0.5f, 0.5f, 0.5f, 80, 80).AddComponent<rotatetotate>();
        layer.gameShowLoad = wait;
        // All four buy buttons call BtnClick_Buy and differ only by their argument, 1 to 4;
        // Btn_Close passes none.
        Tap("Btn_WatchAD", shop.transform, 0.5f, 0.7f, layer, "BtnClick_Buy", 1);
        // The button is built first and the label is made its child, so the label's anchors are
        // fractions of the button's 160 by 70 rect; the field takes the label's Text.
        layer.txtStar100 = Label("Txt_Star100", Tap("Btn_Buy100", shop.transform, 0.5f, 0.6f, layer, "BtnClick_Buy", 2).transform, 0.5f, 0.5f, "100 Hints").GetComponent<Text>();
        layer.notAdShow = Label("Txt_NotAD", Tap("Btn_NotAD", shop.transform, 0.5f, 0.5f, layer, "BtnClick_Buy", 3).transform, 0.5f, 0.5f, "No Ads").GetComponent<Text>();
        Tap("Btn_Restore", shop.transform, 0.5f, 0.4f, layer, "BtnClick_Buy", 4);
        Tap("Btn_Close", shop.transform, 0.9f, 0.9f, layer, "BtnClick_Close");
        return shop;
    }

    static void BuildHome()
    {
        // The root carries the scene script and is not a prefab, so it and everything under it is
        // updated and visible to Host.Tap and Host.Show.
        var root = Node("HomeScene", null, 0, 0, 1, 1);
        var home = root.AddComponent<HomeScene>();
        var panel = Node("Panel", root.transform, 0, 0, 1, 1);
        panel.AddComponent<AutoFit>();
        // The background is 720 by 1280 at the panel's centre, whatever size the panel itself has.
        Picture("Img_Bg", panel.transform, 0.5f, 0.5f, 0.5f, 0.5f, 720, 1280).AddComponent<AutoGameBg>();
        home.objGameName = Label("Txt_GameName", panel.transform, 0.5f, 0.8f, "");
        home.HintsNum = Label("Txt_Hints", panel.transform, 0.5f, 0.7f, "").GetComponent<Text>();
        Label("Txt_TapToStart", panel.transform, 0.5f, 0.45f, "Tap to start").AddComponent<FadeInAndOut>();
        // Host.Tap looks buttons up by these names, so renaming one changes the command that
        // reaches it.
        Tap("Btn_TapToStart", panel.transform, 0.5f, 0.5f, home, "BtnClick_TapGameBegin");
        Tap("Btn_Help", panel.transform, 0.2f, 0.2f, home, "BtnClick_GameHelp");
        Tap("Btn_Shop", panel.transform, 0.4f, 0.2f, home, "BtnClick_ShowShop");
        Tap("Btn_Share", panel.transform, 0.6f, 0.2f, home, "BtnClick_Share");
        Tap("Btn_Rate", panel.transform, 0.8f, 0.2f, home, "BtnClick_RateApp");
        // Both are prefabs, so nothing of the sound handle or the shop is in the scene until a
        // script clones it.
        home.gameSoundHandle = Sound();
        home.objShopLayer = Shop(Tip());
    }

    /// <summary>The board's three overlaid objects share this size and centre.</summary>
    public static readonly Vector2 BoardSize = new Vector2(640, 427);
    /// <summary>
    /// The board's centre as a point anchor on the panel; the board panels use it with BoardSize as
    /// their fixed size.
    /// </summary>
    const float BoardX = 0.5f, BoardY = 0.45f;

    static GameObject Piece(string name, float width, float height, bool resets)
    {
        // A centred image prefab of a fixed size; resets adds ResetLevelDelete, and Img_Arrow is
        // the only piece built without it.
        var piece = Prefab(name, 0.5f, 0.5f, 0.5f, 0.5f, width, height);
        piece.AddComponent<Image>();
        if (resets) piece.AddComponent<ResetLevelDelete>();
        return piece;
    }

    static GameObject Block(string name, float width, float height)
    {
        // The GameBlock sits on the prefab and its picture is a child of the same size, so the
        // block's rect and its image match.
        var block = Prefab(name, 0.5f, 0.5f, 0.5f, 0.5f, width, height);
        block.AddComponent<GameBlock>();
        Picture("Img_Block", block.transform, 0.5f, 0.5f, 0.5f, 0.5f, width, height);
        return block;
    }

    static void BuildGame<T>(string name) where T : MonoBehaviour, new()
    {
        var root = Node(name, null, 0, 0, 1, 1);
        // Through dynamic, one builder sets the fields of GameScene and GameSceneHelp by name;
        // binding happens at run time, so a field that T lacks throws only when its line runs.
        dynamic scene = root.AddComponent<T>();
        var panel = Node("Panel", root.transform, 0, 0, 1, 1);
        panel.AddComponent<AutoFit>();
        Picture("Img_Bg", panel.transform, 0.5f, 0.5f, 0.5f, 0.5f, 720, 1280).AddComponent<AutoGameBg>();
        scene.gameID = Label("Txt_ID", panel.transform, 0.2f, 0.9f, "").GetComponent<Text>();
        scene.gameMove = Label("Txt_Moves", panel.transform, 0.2f, 0.85f, "").GetComponent<Text>();
        scene.moveBest = Label("Txt_Best", panel.transform, 0.5f, 0.85f, "").GetComponent<Text>();
        scene.gameHints = Label("Txt_Hints", panel.transform, 0.8f, 0.85f, "").GetComponent<Text>();
        // Only GameSceneHelp gets the Txt_Tip label.
        if (scene is GameSceneHelp help) help.hintsTextShow = Label("Txt_Tip", panel.transform, 0.5f, 0.75f, "").GetComponent<Text>();
        Tap("Btn_Back", panel.transform, 0.15f, 0.1f, scene, "BtnClick_GameBack");
        Tap("Btn_More", panel.transform, 0.5f, 0.1f, scene, "BtnClick_GameMore");
        Tap("Btn_Hints", panel.transform, 0.85f, 0.1f, scene, "BtnClick_GameHints");
        // A zero-size node at the same anchor point as Btn_Hints, so its particle system sits over
        // that button.
        var helpParticle = Node("Particle_Help", panel.transform, 0.85f, 0.1f, 0.85f, 0.1f);
        helpParticle.AddComponent<ParticleSystem>();
        scene.nodeHelpParticle = helpParticle;

        var lines = Node("Panel_Line", panel.transform, BoardX, BoardY, BoardX, BoardY, BoardSize.x, BoardSize.y);
        // showLine fills Panel_Line, with anchors 0 to 1 and size 0.
        Node("showLine", lines.transform, 0, 0, 1, 1);
        // A bar along its x axis, turned a quarter so that LevelLineShow's turns lay it along the diagonals; it sets the length.
        var line = Piece("Img_Line", 10, 2, true);
        line.transform.localRotation = Quaternion.Euler(0, 0, 90);
        lines.AddComponent<LevelLineShow>().cellLine = line;

        var action = Node("Panel_Action", panel.transform, BoardX, BoardY, BoardX, BoardY, BoardSize.x, BoardSize.y);
        // Both nodes are 60 by 60 and anchored to the board's bottom-left corner; they carry no
        // component and no field holds them here.
        Node("Img_InJump", action.transform, 0, 0, 0, 0, 60, 60);
        Node("Img_OutJump", action.transform, 0, 0, 0, 0, 60, 60);
        var heart = Node("Particle_Heart", action.transform, 0.5f, 0.9f, 0.5f, 0.9f);
        heart.AddComponent<ParticleSystem>();
        var actionShow = action.AddComponent<LevelActionShow>();
        actionShow.waitRabbit = Piece("Img_WaitRabbit", 50, 60, true);
        actionShow.jumpRabbit = Piece("Img_JumpRabbit", 50, 60, true);
        // NodeJumpAction goes on the jump-rabbit prefab itself, and the move panel's jumpRabbit
        // below takes that same object, so both scripts refer to one prefab.
        actionShow.jumpRabbit.AddComponent<NodeJumpAction>();
        actionShow.showLoveParticle = heart;

        // Moving the pivot to the top centre and raising it by half the board height makes this
        // panel cover the same area as the centred panels: the rect runs from -427 to 0 below the
        // pivot, and the pivot sits 213.5 above the anchor point, which gives -213.5 to 213.5, as
        // for the others.
        var move = Node("Panel_Move", panel.transform, BoardX, BoardY, BoardX, BoardY, BoardSize.x, BoardSize.y);
        ((RectTransform)move.transform).pivot = new Vector2(0.5f, 1);
        ((RectTransform)move.transform).anchoredPosition = new Vector2(0, BoardSize.y / 2);
        // This is the only object built with a Collider2D.
        move.AddComponent<Collider2D>();
        var moveShow = move.AddComponent<LevelMoveShow>();
        // All three block prefabs are 200 by 134; the level list's tiles below are 40 by 27.
        moveShow.blockHeng = Block("Block_Heng", 200, 134);
        moveShow.blockSu = Block("Block_Su", 200, 134);
        moveShow.rabbitboat = Block("Block_Boat", 200, 134);
        moveShow.jumpRabbit = actionShow.jumpRabbit;
        moveShow.helpArrow = Piece("Img_Arrow", 100, 20, false);

        // One tip prefab serves both the scene and its shop, so both fields refer to the same
        // object.
        var tip = Tip();
        scene.gameShowTip = tip;
        scene.gameShopLayer = Shop(tip);
        scene.gameLevel = Piece("Img_Level", 30, 10, true);
        scene.gameShowEnd = EndLayer();
        scene.gameShowLevel = LevelList();
    }

    static GameObject EndLayer()
    {
        var end = Prefab("GameEndLayer", 0, 0, 1, 1);
        var layer = end.AddComponent<GameEndLayer>();
        Picture("Img_EndBg", end.transform, 0, 0, 1, 1);
        // Three hearts sit at x 0.3, 0.5 and 0.7 and are each built inactive; CloneTree copies
        // that flag, so Engine.Objects and Host.Show skip them and their particle children until a
        // script activates them.
        layer.gameHeartWin = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            var heart = Picture("Img_Heart" + (i + 1), end.transform, 0.3f + 0.2f * i, 0.6f, 0.3f + 0.2f * i, 0.6f, 80, 80);
            Node("Particle System", heart.transform, 0.5f, 0.5f, 0.5f, 0.5f).AddComponent<ParticleSystem>();
            heart.SetActive(false);
            layer.gameHeartWin[i] = heart;
        }
        layer.gameBestStep = Label("Txt_BestStep", end.transform, 0.5f, 0.5f, "");
        layer.gameUserMoves = Label("Txt_UserMoves", end.transform, 0.5f, 0.45f, "");
        Tap("Btn_Home", end.transform, 0.2f, 0.3f, layer, "BtnClick_Home");
        Tap("Btn_Replay", end.transform, 0.5f, 0.3f, layer, "BtnClick_Replay");
        Tap("Btn_Next", end.transform, 0.8f, 0.3f, layer, "BtnClick_Next");
        return end;
    }

    static GameObject LevelList()
    {
        var list = Prefab("GameLevelLayer", 0, 0, 1, 1);
        var layer = list.AddComponent<GameLevelLayer>();
        Picture("Img_ListBg", list.transform, 0, 0, 1, 1);
        // The scroll content spans 10% to 90% across the list layer and 10% to 80% up it.
        layer.nodeScrollContent = Node("Content", list.transform, 0.1f, 0.1f, 0.9f, 0.8f);
        layer.btnListRank = Tap("Btn_NotFinish", list.transform, 0.2f, 0.9f, layer, "BtnClick_SelectNotFinish");
        layer.btnFinishRank = Tap("Btn_Finish", list.transform, 0.5f, 0.9f, layer, "BtnClick_SelectFinish");
        // A toggle rather than a button: Host.Tap flips its isOn and then invokes onValueChanged,
        // which calls BtnClick_RandOrder.
        var order = Node("Toggle_Order", list.transform, 0.8f, 0.9f, 0.8f, 0.9f, 80, 50);
        Picture("Background", order.transform, 0, 0, 1, 1);
        order.AddComponent<Toggle>().onValueChanged.AddPersistentListener(layer, "BtnClick_RandOrder");
        layer.btnRankOrder = order;
        Tap("Btn_Close", list.transform, 0.9f, 0.05f, layer, "BtnClick_Close");

        // The row template is anchored at the top centre of its parent at a fixed 560 by 120, so a
        // clone with anchoredPosition zero is centred on the parent's top edge.
        var row = Prefab("LevelItem", 0.5f, 1, 0.5f, 1, 560, 120);
        var item = row.AddComponent<GameLevelScrollItem>();
        row.AddComponent<RemoveScrollItem>();
        item.nodeLevelID = Label("Txt_LevelID", row.transform, 0.2f, 0.5f, "");
        item.nodeLevelImage = new GameObject[4];
        // Four 20 by 20 images at x 0.40, 0.45, 0.50 and 0.55, kept in this order in
        // nodeLevelImage.
        for (int i = 0; i < 4; i++) item.nodeLevelImage[i] = Picture("Img_Level" + (i + 1), row.transform, 0.4f + 0.05f * i, 0.5f, 0.4f + 0.05f * i, 0.5f, 20, 20);
        // Three inactive hearts, img_heart01 to img_heart03, at x 0.46, 0.52 and 0.58; no field
        // holds them.
        for (int i = 1; i <= 3; i++) Picture("img_heart0" + i, row.transform, 0.4f + 0.06f * i, 0.2f, 0.4f + 0.06f * i, 0.2f, 24, 24).SetActive(false);
        Tap("Btn_Select", row.transform, 0.9f, 0.5f, item, "BtnClick_SelectItem");
        // A 120 by 80 cell whose script holds three 40 by 27 tile prefabs; the tiles are not
        // placed under the cell.
        var cell = Node("Cell", row.transform, 0.7f, 0.5f, 0.7f, 0.5f, 120, 80);
        var cellShow = cell.AddComponent<GameLevelScrollItemCell>();
        cellShow.objNodeBoat = Block("Tile_Boat", 40, 27);
        cellShow.objNodeHeng = Block("Tile_Heng", 40, 27);
        cellShow.objNodeSu = Block("Tile_Su", 40, 27);
        item.nodeLevelShowLayer = cell;
        layer.scrollItem = row;
        return list;
    }
}
