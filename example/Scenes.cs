// The scenes and prefabs, as the scene files would lay them out: each scene a Canvas-tagged root with
// the objects its controllers' fields name. Unset public fields of engine types get fresh objects
// named after the field.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Match makes one move button per name here, and each button calls match.Move with its own
    /// name.
    /// </summary>
    static readonly string[] places = { "cafeteria", "infirmary", "laboratory", "storage", "control-room" };

    /// <summary>
    /// Only stores builders, keyed by scene name or prefab path; none of them runs here.
    /// </summary>
    public static void Register()
    {
        SceneManager.scenes[ENV.SCENE_CONNECTION] = () =>
        {
            GameObject root = Root(ENV.SCENE_CONNECTION);
            var connection = root.AddComponent<ConnectionController>();
            connection.alertCard = Child("alertCard", root);
            connection.alertText = Add<Text>("alertText", connection.alertCard);
            // Fill gives the lamp's unset public fields of engine types their own child objects.
            Fill(Add<LampBlink>("lamp", root));
            Add<DEBUGGER>("debugger", root);
        };
        SceneManager.scenes[ENV.SCENE_LOGIN] = () => Root(ENV.SCENE_LOGIN).AddComponent<LoginController>();
        SceneManager.scenes[ENV.SCENE_TUTORIAL] = () =>
        {
            GameObject root = Root(ENV.SCENE_TUTORIAL);
            var tutorial = root.AddComponent<TutorialController>();
            // Pages and dots must be the same length, because ShowPage reads dots[i] for every
            // page index i.
            tutorial.pages = new GameObject[3];
            tutorial.dots = new Image[3];
            for (int i = 0; i < 3; i++)
            {
                var page = Add<Text>("page" + (i + 1), root);
                page.text = "Tutorial page " + (i + 1);
                // Each page is a Text object, and its GameObject is what the controller turns on
                // and off.
                tutorial.pages[i] = page.gameObject;
                tutorial.dots[i] = Add<Image>("dot" + (i + 1), root);
            }
            var hand = Add<ScrollHand>("hand", root);
            hand.amplitude = 0.5f;
            hand.verticalSpeed = 2f;
        };
        SceneManager.scenes[ENV.SCENE_JOINROOM] = () => Fill(Root(ENV.SCENE_JOINROOM).AddComponent<JoinRoomController>());
        SceneManager.scenes[ENV.SCENE_CREATEROOM] = () =>
        {
            GameObject root = Root(ENV.SCENE_CREATEROOM);
            var create = root.AddComponent<CreateRoomController>();
            create.jobsTab = Child("jobsTab", root);
            create.jobsList = Child("jobsList", create.jobsTab);
            // Fill creates the card's name Text, count Text and icon Image as children, so
            // AvailableJobCard.UpdateCard has targets to set. The genotype card reuses the same
            // type.
            create.jobCard = Fill(Add<AvailableJobCard>("jobCard", create.jobsTab)).gameObject;
            create.genotypesTab = Child("genotypesTab", root);
            create.genotypesList = Child("genotypesList", create.genotypesTab);
            create.genotypeCard = Fill(Add<AvailableJobCard>("genotypeCard", create.genotypesTab)).gameObject;
            // Fill runs after the fields set above, so it fills only the ones still null, such as
            // createButton, which must exist before the listener is added.
            Fill(create).createButton.onClick.AddListener(create.CreateRoom);
        };
        SceneManager.scenes[ENV.SCENE_ROOM] = () =>
        {
            GameObject root = Root(ENV.SCENE_ROOM);
            var room = root.AddComponent<RoomController>();
            Child("Jobs List", root);
            room.jobCard = Fill(Add<SelectedJobCard>("jobCard", root)).gameObject;
            room.loadingModal = Child("loadingModal", root);
            // The loading modal starts inactive, so Host's object walk leaves it out of screen and
            // commands until it is shown.
            room.loadingModal.SetActive(false);
            room.loadingGear = Add<RotateGear>("loadingGear", root).gameObject;
            Fill(room).leaveRoom.onClick.AddListener(room.LeaveRoom);
        };
        SceneManager.scenes[ENV.SCENE_LOADER] = () => Root(ENV.SCENE_LOADER).AddComponent<LoaderController>();
        SceneManager.scenes[ENV.SCENE_MATCH] = Match;
        SceneManager.scenes[ENV.SCENE_END] = () =>
        {
            GameObject root = Root(ENV.SCENE_END);
            var end = root.AddComponent<EndController>();
            end.playersList = Child("playersList", root);
            end.playerCard = Fill(Add<EndPlayerCard>("playerCard", root)).gameObject;
            Fill(end);
        };

        Resources.prefabs["Prefabs/QRCard"] = () => Fill(new GameObject("QRCard").AddComponent<QRCard>()).gameObject;
        Resources.prefabs["Prefabs/ReportCard"] = () =>
        {
            var report = new GameObject("ReportCard").AddComponent<ReportCard>();
            // One Text per status name, in the same order as ENV.PLAYER_STATUS and
            // ENV.BASE_STATUS, because ReportCard.UpdateCard indexes both with the same i.
            report.playerTexts = Array.ConvertAll(ENV.PLAYER_STATUS, status => Add<Text>(status, report.gameObject));
            report.baseTexts = Array.ConvertAll(ENV.BASE_STATUS, status => Add<Text>(status, report.gameObject));
            return report.gameObject;
        };
        Resources.prefabs["Prefabs/RequirementsCard"] = () =>
        {
            var card = new GameObject("RequirementsCard").AddComponent<RequirementsCard>();
            // DeclaredOnly limits this to fields declared on RequirementsCard itself; each
            // GameObject field becomes a row, so a field named energyReq would get the label
            // "energy".
            foreach (var field in typeof(RequirementsCard).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                if (field.FieldType == typeof(GameObject))
                {
                    // Each requirement row: a label, then its value Text as the second child.
                    GameObject row = Child(field.Name, card.gameObject);
                    Add<Text>("label", row).text = field.Name.Replace("Req", "");
                    Add<Text>("value", row);
                    field.SetValue(card, row);
                }
            // Runs after the rows are set, so only the card's other null fields get children.
            return Fill(card).gameObject;
        };
        Resources.prefabs["Prefabs/EndCard"] = () =>
        {
            var card = new GameObject("EndCard").AddComponent<GeneralController>();
            Add<Button>("End", card.gameObject).onClick.AddListener(() => card.LoadScene(ENV.SCENE_END));
            return card.gameObject;
        };
        // The Debug tag is what puts the console in Host's list of objects.
        Resources.prefabs["Prefabs/IngameDebugConsole"] = () => new GameObject("IngameDebugConsole") { tag = "Debug" };
    }

    static void Match()
    {
        GameObject root = Root(ENV.SCENE_MATCH);
        var match = root.AddComponent<MatchController>();

        match.movesContainer = Child("movesContainer", root);
        match.movesActions = Child("movesActions", match.movesContainer);
        foreach (string place in places)
        {
            var move = Add<Button>(place, match.movesActions);
            Add<Image>("icon", move.gameObject);
            // A foreach variable is new in each pass, so each button's listener keeps its own
            // place.
            move.onClick.AddListener(() => match.Move(place));
        }

        match.playerActionsContainer = Child("playerActionsContainer", root);
        match.playerActions = Child("playerActions", match.playerActionsContainer);
        // The numbers are the required health, stamina, food, energy and medicine, in that order.
        // Cook, for example, needs the cafeteria, the cook job, 2 stamina and 5 base food, and
        // ConfigureAction checks these against the state. requiredNutrition is never set and stays
        // 0.
        Action(match.playerActions, "cook", "Cook", "Turns food into meals", false, "cafeteria", "cook", 0, 2, 5, 0, 0);
        Action(match.playerActions, "heal", "Heal", "Treats a player", true, "infirmary", "medic", 0, 1, 0, 0, 1);
        // An empty location or job means any location or any job.
        Action(match.playerActions, "cleanup", "Clean up", "Takes a body away", true, "", "janitor", 0, 1, 0, 0, 0);
        Action(match.playerActions, "repair", "Repair", "Repairs the generator", false, "control-room", "mechanic", 3, 2, 0, 10, 0);
        Action(match.playerActions, "rest", "Rest", "Recovers stamina", false, "", "", 0, 0, 0, 0, 0);

        match.meetingContainer = Child("meetingContainer", root);
        var ready = Fill(Add<MeetingReady>("meeting", match.meetingContainer));
        ready.readyButton.onClick.AddListener(ready.Ready);

        var select = root.AddComponent<SelectTarget>();
        // One object serves as both the selector's container and the match controller's
        // targetSelectorContainer.
        select.selectTargetContainer = match.targetSelectorContainer = Child("targetSelectorContainer", root);
        select.playerDropdown = Add<Dropdown>("playerDropdown", select.selectTargetContainer);
        select.completeButton = Add<Button>("completeButton", select.selectTargetContainer);
        select.completeButton.onClick.AddListener(select.CompleteAction);

        match.queueContainer = Child("queueContainer", root);
        var queue = root.AddComponent<QueueController>();
        queue.queueList = Child("queueList", match.queueContainer);
        queue.turnCard = Fill(Add<QueueCard>("turnCard", queue.queueList)).gameObject;
        queue.turnCard.tag = "Template";

        var players = root.AddComponent<PlayerListController>();
        players.playersList = Child("playersList", root);
        players.playerCard = Fill(Add<LocationPlayerCard>("playerCard", players.playersList)).gameObject;
        players.playerCard.tag = "Template";

        // Fill must come first: it creates the Text and Image fields that the two arrays are built
        // from, and it sets those array fields to empty arrays, which the next two lines replace.
        var status = Fill(root.AddComponent<StatusPanelsController>());
        status.fadableTexts = new[] { status.energyPerc, status.foodPerc, status.remedyPerc };
        status.fadableImages = new[] { status.energyIcon, status.energyFill, status.foodIcon, status.foodFill, status.remedyIcon, status.remedyFill, status.generatorFill };
        // Places the genotype object under the genotype bar.
        status.genotype.transform.SetParent(status.genotypeBar.transform, false);
        // Filled last, so the containers set above are kept and only the remaining null fields get
        // children.
        Fill(match);
    }

    static void Action(GameObject parent, string name, string realName, string description, bool hasTarget, string location,
        string job, int health, int stamina, int food, int energy, int medicine)
    {
        var action = Add<ExecuteAction>(name, parent);
        action.actionName = name;
        action.actionRealName = realName;
        action.actionDescription = description;
        action.hasTarget = hasTarget;
        action.requiredLocation = location;
        action.requiredJob = job;
        action.requiredHealth = health;
        action.requiredStamina = stamina;
        action.requiredFood = food;
        action.requiredEnergy = energy;
        action.requiredMedicine = medicine;
        // The Button sits on the action's own object because ConfigureAction reads
        // GetComponent<Button>() there. The icon is the only child, and ConfigureAction expects an
        // Image on every child.
        action.gameObject.AddComponent<Button>().onClick.AddListener(action.Click);
        Add<Image>("icon", action.gameObject);
    }

    /// <summary>
    /// AlertsService and Host's object walk find scene roots by the Canvas tag.
    /// </summary>
    static GameObject Root(string name) => new GameObject(name) { tag = "Canvas" };

    static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static T Add<T>(string name, GameObject parent) where T : Component => Child(name, parent).AddComponent<T>();

    /// <summary>
    /// Leaves set fields alone. A null GameObject field gets a child named after the field, a null
    /// component field whose type's namespace starts with UnityEngine (such as Text, Image or
    /// Button from UnityEngine.UI) gets a child carrying that component, and a null array gets an
    /// empty one. Other types stay null.
    /// </summary>
    static T Fill<T>(T component) where T : Component
    {
        foreach (var field in component.GetType().GetFields())
        {
            if (field.GetValue(component) != null) continue;
            if (field.FieldType == typeof(GameObject)) field.SetValue(component, Child(field.Name, component.gameObject));
            else if (field.FieldType.IsSubclassOf(typeof(Component)) && field.FieldType.Namespace.StartsWith("UnityEngine"))
                field.SetValue(component, Child(field.Name, component.gameObject).AddComponent(field.FieldType));
            else if (field.FieldType.IsArray) field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
        }
        return component;
    }
}
