/*
 * Builds the menu's UI prefabs in code and hangs them on the assets that GameData.Build made, so
 * it must run after Build. Each prefab is a UIPrefab root with named child parts, one per
 * reference its script uses. Rows are shared where possible: all avatars use one row and one
 * model, all vehicles one row and all paints one row, while each paint gets its own display model
 * of its vehicle. Four prefabs are kept in static fields for MenuScene to hand to its views.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

/// <summary>
/// The menu's prefabs built in code: the reward rows and display models of the items, the avatar
/// button, the challenge row, the battle-pass level view and the result popup (in Resources as
/// "ResultScreen"). Only the objects, components and references their scripts use; blank art.
/// </summary>
public static partial class GameData
{
    public static AvatarButton AvatarButtonPrefab;
    public static QuestView QuestViewPrefab;
    public static BattlepassLevelView BattlePassLevelViewPrefab;
    public static ResultScreen ResultScreenPrefab;

    /// <summary>
    /// Coin is the only item here given a display model; fame and the battle pass get only reward
    /// rows, both built by MeterRow.
    /// </summary>
    static partial void AddMenuPrefabs()
    {
        Coin.itemPrefab = VehiclePrefabs.BodyMesh(EngineHost.NewPrefab("CoinModel"));
        Coin.rewardItemPrefab = CoinRow();
        Fame.rewardItemPrefab = MeterRow<RewardItemFame>("RewardItemFame");
        BattlePass.rewardItemPrefab = MeterRow<RewardItemXP>("RewardItemXP");

        // One avatar model and one row are built and then shared by all four avatars.
        var avatarModel = AvatarModel();
        var avatarRow = ModelRow<RewardItemAvatar>("RewardItemAvatar");
        foreach (var avatar in Avatars)
        {
            avatar.itemPrefab = avatarModel;
            avatar.rewardItemPrefab = avatarRow;
        }

        // The vehicle and paint rows are kept in Info as well as on each vehicle and paint; only
        // the vehicle row gets a Name label, wired to its vehicleName field.
        Info.rewardItemVehicle = ModelRow<RewardItemVehicle>("RewardItemVehicle");
        Set(Info.rewardItemVehicle, "vehicleName", Child<TextMeshProUGUI>(Info.rewardItemVehicle.gameObject, "Name"));
        Info.rewardItemVehicleCustomization = ModelRow<RewardItemVehicleCustomization>("RewardItemVehicleCustomization");
        foreach (var vehicle in Vehicles)
        {
            vehicle.rewardItemPrefab = Info.rewardItemVehicle;
            foreach (var paint in vehicle.customizations)
            {
                // The vehicle's model the paint is shown on.
                paint.itemPrefab = VehiclePrefabs.DisplayModel(vehicle.vehicleName);
                paint.rewardItemPrefab = Info.rewardItemVehicleCustomization;
            }
        }

        // MenuScene.Build reads these three fields when it wires the avatar list, the challenge
        // list and the battle pass, so this must run before the menu is built.
        AvatarButtonPrefab = AvatarSelectButton();
        QuestViewPrefab = QuestRow();
        BattlePassLevelViewPrefab = LevelView();
        ResultScreenPrefab = ResultPopup();
        EngineHost.RegisterResource("ResultScreen", ResultScreenPrefab.gameObject);
    }

    static RewardItem CoinRow()
    {
        // The coin row needs only its Amount label.
        var row = UIPrefab("RewardItemCoin").AddComponent<RewardItemCoin>();
        Set(row, "amount", Child<TextMeshProUGUI>(row.gameObject, "Amount"));
        return row;
    }

    /// <summary>
    /// The fame and XP rows: a level-up marker, labels and a progress bar.
    /// </summary>
    static T MeterRow<T>(string name) where T : RewardItem
    {
        // Both meter rows share five parts; the fame row adds a second level label named Rank,
        // while the XP row instead gets an AudioSource for animationSfx. With T = RewardItemFame
        // the added component passes the type check and takes the first branch.
        var row = UIPrefab(name).AddComponent<T>();
        var go = row.gameObject;
        Set(row, "levelUp", Child(go, "LevelUp"));
        Set(row, "levelText", Child<TextMeshProUGUI>(go, "Level"));
        Set(row, "amountText", Child<TextMeshProUGUI>(go, "Amount"));
        Set(row, "amountGainedText", Child<TextMeshProUGUI>(go, "Gained"));
        Set(row, "progressImage", Child<UIImage>(go, "Progress"));
        if (row is RewardItemFame)
        {
            Set(row, "levelText2", Child<TextMeshProUGUI>(go, "Rank"));
        }
        else
        {
            Set(row, "animationSfx", go.AddComponent<AudioSource>());
        }
        return row;
    }

    /// <summary>
    /// The avatar, vehicle and paint rows: the item's model fitted into a rect, and an icon.
    /// </summary>
    static T ModelRow<T>(string name) where T : RewardItem
    {
        // The Model part gets its RectTransform before the ChildMeshFitter that fills meshRoot.
        var row = UIPrefab(name).AddComponent<T>();
        var meshRoot = Child(row.gameObject, "Model");
        meshRoot.AddComponent<RectTransform>();
        Set(row, "meshRoot", meshRoot.AddComponent<ChildMeshFitter>());
        Set(row, "icon", Child<Image>(row.gameObject, "Icon"));
        return row;
    }

    static AvatarButton AvatarSelectButton()
    {
        // Image, Button and AvatarButton all sit on the root object; the Selected child is the
        // overlay.
        var button = UIPrefab("AvatarButton");
        button.AddComponent<Image>();
        button.AddComponent<Button>();
        var avatarButton = button.AddComponent<AvatarButton>();
        avatarButton.selectedOverlay = Child(button, "Selected");
        return avatarButton;
    }

    static QuestView QuestRow()
    {
        var view = UIPrefab("QuestView").AddComponent<QuestView>();
        var go = view.gameObject;
        view.headerLabel = Child<TextMeshProUGUI>(go, "Header");
        view.descriptionLabel = Child<TextMeshProUGUI>(go, "Description");
        view.progressLabel = Child<TextMeshProUGUI>(go, "Progress");
        view.progressImage = Child<Image>(go, "ProgressBar");
        // The Claim button's click goes straight to the view's Claim method, and claimButton holds
        // the button's object.
        var claim = Child<Button>(go, "Claim");
        claim.onClick.AddListener(view.Claim);
        view.claimButton = claim.gameObject;
        return view;
    }

    static BattlepassLevelView LevelView()
    {
        var view = UIPrefab("BattlepassLevelView").AddComponent<BattlepassLevelView>();
        var go = view.gameObject;
        view.nextLevelLabel = Child<TextMeshProUGUI>(go, "Level");
        view.rewardLabel = Child<TextMeshProUGUI>(go, "Reward");
        // The reward slot is a bare RectTransform part; claimedColor is opaque mid grey (0.5, 0.5,
        // 0.5, 1).
        view.rewardSlot = Child(go, "Slot").AddComponent<RectTransform>();
        view.rewardImage = Child<Image>(go, "Background");
        view.claimedColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        return view;
    }

    /// <summary>
    /// The popup's content under root, which stays hidden until the popup shows it.
    /// </summary>
    static ResultScreen ResultPopup()
    {
        var go = UIPrefab("ResultScreen");
        go.AddComponent<Canvas>();
        var popup = go.AddComponent<ResultScreen>();
        popup.root = Child(go, "Root");
        popup.headerLabel = Child<TextMeshProUGUI>(popup.root, "Header");
        popup.experienceMeter = Child<Image>(popup.root, "ExperienceMeter");
        popup.levelLabel = Child<TextMeshProUGUI>(popup.root, "Level");
        popup.fameMeter = Child<Image>(popup.root, "FameMeter");
        popup.rankLabel = Child<TextMeshProUGUI>(popup.root, "Rank");
        var close = Child<Button>(popup.root, "Close");
        close.onClick.AddListener(popup.Close);
        // The burn effect is an empty prefab.
        popup.burnEffectPrefab = EngineHost.NewPrefab("BurnEffect");
        // The root is hidden only after all its parts are made and wired.
        popup.root.SetActive(false);
        return popup;
    }

    static GameObject AvatarModel()
    {
        // The shared avatar model is a BodyMesh prefab with front and back SpriteRenderers, which
        // BattlePassAvatarItem holds.
        var model = VehiclePrefabs.BodyMesh(EngineHost.NewPrefab("AvatarModel"));
        var avatarItem = model.AddComponent<BattlePassAvatarItem>();
        avatarItem.spriteFront = Child<SpriteRenderer>(model, "Front");
        avatarItem.spriteBack = Child<SpriteRenderer>(model, "Back");
        return model;
    }

    /// <summary>
    /// A part with no added component; the generic Child&lt;T&gt; calls above come from
    /// SceneBuilder.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        return VehiclePrefabs.Part(parent, name);
    }
}
