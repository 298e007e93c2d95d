// The host's part of the game, which the engine does in Unity: it lays out the "menu" and "map"
// scenes (placeholder art, no meshes), runs the frame loop of the engine stand-in in stubs/ and
// turns typed commands into input. `show` prints what the screen holds.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    /// <summary>
    /// Start builds the menu before any input is read; after that each console line becomes one
    /// command, until input ends or a script calls Application.Quit, which sets Engine.quit.
    /// </summary>
    public static void Main()
    {
        Start();
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null)
            Command(line);
    }

    /// <summary>
    /// LoadScene only records the scene's name, so the closing EndFrame is what builds the menu and
    /// starts its behaviours. Quit is reset here because the tests call Start again before each
    /// test.
    /// </summary>
    public static void Start()
    {
        // The invariant culture makes "click 1.5 2" parse with a dot, and makes Show print numbers
        // with a dot, on any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.scenes["menu"] = () => new GameObject("Menu").AddComponent<Menu>();
        Engine.scenes["map"] = Map;
        Engine.quit = false;
        SceneManager.LoadScene("menu");
        Engine.EndFrame();
    }

    /// <summary>
    /// Each case's guard checks its own arguments. If a guard fails, the line falls through to
    /// default and the usage text is printed. Only click, key, press and run advance frames; hold
    /// and release change the keys that take effect from the next frame on.
    /// </summary>
    public static void Command(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float x = 0, y = 0;
        int n = 0;
        KeyCode key = 0;
        // This is true only for exactly two words where the second parses as a KeyCode, such as
        // "hold R".
        bool keyGiven = w.Length == 2 && Enum.TryParse(w[1], out key);
        // A blank line gives null here, which matches no case and so ends in the usage message.
        switch (w.FirstOrDefault())
        {
            case "click" when w.Length == 3 && float.TryParse(w[1], out x) && float.TryParse(w[2], out y):
                // Screen pixels, read by the camera's ScreenPointToRay in this frame's Update.
                // Frame clears mouseDown afterwards, so each click lasts exactly one frame.
                Input.mousePosition = new Vector3(x, y, 0);
                Input.mouseDown = true;
                Engine.Frame();
                break;
            case "hold" when keyGiven:
                // Held keys answer GetKey on every later frame until "release" removes them.
                Input.held.Add(key);
                break;
            case "release" when keyGiven:
                Input.held.Remove(key);
                break;
            case "key" when keyGiven:
                // The press is seen by GetKeyDown and GetKey during this single frame, because
                // Frame clears pressed at its end.
                Input.pressed.Add(key);
                Engine.Frame();
                break;
            // The work happens inside the guard. Press returns false for a bad target or bad
            // numbers, and the line then falls to default; on success the case body has nothing
            // left to do.
            case "press" when w.Length > 1 && Press(w[1], w.Skip(2).ToArray()):
                break;
            case "run" when w.Length == 2 && int.TryParse(w[1], out n) && n >= 0:
                // The loop stops early once a script quits, so "run 100" after an exit runs no
                // further frames.
                for (int i = 0; i < n && !Engine.quit; i++)
                    Engine.Frame();
                break;
            case "show" when w.Length == 1:
                Console.Write(Show());
                break;
            default:
                Console.WriteLine("not understood: " + line.Trim() + " (click X Y, hold KEY, release KEY, key KEY, press Type.Method [number], run N, show)");
                break;
        }
    }

    // What a UI button does: calls the public method on the loaded scene's component of the type.
    static bool Press(string target, string[] number)
    {
        // The target must be exactly one dot-separated pair, for example "UI.BuyCar". The type is
        // then looked up by that name in the assembly that holds Menu.
        string[] parts = target.Split('.');
        Type type = parts.Length == 2 ? typeof(Menu).Assembly.GetType(parts[0]) : null;
        // GetMethod with only a name finds public methods only.
        MethodInfo method = type?.GetMethod(parts[1]);
        // Every extra word must be an int. "UI.SetCarPrice -1" gives args {-1}, while a word like
        // "x" becomes null and is refused on the next line.
        object[] args = number.Select(s => int.TryParse(s, out int v) ? (object)v : null).ToArray();
        // The numbers must match the parameter count, so "UI.SetCarPrice" with no number is
        // refused.
        if (method == null || method.GetParameters().Length != args.Length || args.Contains(null))
            return false;
        // The call runs as the frame's input step, after FixedUpdate and Update, as a button event
        // would. FindObjectOfType only sees components on active objects; with none, an instance
        // method gets a null target, and Engine's Run prints the exception instead of stopping.
        Engine.Frame(() => method.Invoke(Object.FindObjectOfType(type), args));
        return true;
    }

    public static string Show()
    {
        var s = new StringBuilder($"scene {Engine.scene}\n");
        // Only active objects are listed, so hidden dialogs and the inactive Bubble template are
        // left out. The " at " part appears only under a RectTransform parent, such as a speech
        // bubble's label.
        foreach (GameObject go in Engine.objects.Where(o => o.activeInHierarchy))
            if (go.GetComponent<Text>() is Text t)
                s.Append($"text {go.name} \"{t.text}\" color {t.color} scale {go.transform.localScale.x:0.###}{(go.transform.parent is RectTransform r ? " at " + r.anchoredPosition : "")}\n");
        var gm = Object.FindObjectOfType<GameManager>();
        // In the menu scene there is no GameManager, so the lot loop is skipped.
        for (int i = 0; gm != null && i < gm.parking.childCount; i++)
        {
            Transform lot = gm.parking.GetChild(i);
            Car car = ParkedCar(lot);
            // A lot's child 0 is its Marker, because Map creates it before anything else is
            // parented to the lot.
            Transform marker = lot.GetChild(0);
            // With the 1280 by 720 screen the tests expect, lot 0 at world x -6 prints at (520,
            // 360). The Vector2 cast drops the depth value.
            s.Append($"lot {i} at {(Vector2)Camera.main.WorldToScreenPoint(lot.position)}: {(car != null ? Describe(car) : "empty")}{(marker.gameObject.activeSelf ? " marker scale " + marker.localScale : "")}\n");
        }
        var ui = Object.FindObjectOfType<UI>();
        // The preview appears only while CarCam, its parent, is active.
        if (ui != null && ui.preview_car.activeInHierarchy)
            s.Append($"preview car: {Describe(ui.preview_car.GetComponent<Car>())}\n");
        // This finds only active humans, so the Human template under the inactive Prefabs root is
        // never listed.
        foreach (GameObject h in GameObject.FindGameObjectsWithTag("Human"))
        {
            Human human = h.GetComponent<Human>();
            s.Append($"human at {h.transform.position}{(human.speaking ? $" says \"{human.speech}\"" : "")}\n");
        }
        if (Object.FindObjectOfType<Coffee_Machine>() is Coffee_Machine coffee)
            s.Append($"coffee {coffee.coffee_level:0.##}\n");
        return s.ToString();
    }

    /// <summary>
    /// Returns the first child of the lot that carries a Car, or null. The Marker carries none and
    /// is skipped.
    /// </summary>
    public static Car ParkedCar(Transform lot) => Children(lot).Select(c => c.GetComponent<Car>()).FirstOrDefault(c => c != null);

    // The shown part of a group, and the paint of its "Body" material.
    public static Transform Part(Car car, string group) => Children(car.transform.Find(group)).First(p => p.gameObject.activeSelf);

    /// <summary>
    /// The first read of materials gives the renderer its own copies, and later reads return those
    /// same copies. So this sees a colour that was set earlier through the same property.
    /// </summary>
    public static Color Paint(Car car) => Part(car, "Front").GetComponent<MeshRenderer>().materials.First(m => m.name.Contains("Body")).color;

    /// <summary>
    /// Condition is a fraction: 0.5 prints as "50%".
    /// </summary>
    static string Describe(Car car) =>
        $"price {car.price} condition {car.condition * 100:F0}% rarity {car.rarity:0.##} parts {Part(car, "Front").gameObject.name} {Part(car, "Back").gameObject.name} {Part(car, "Roof").gameObject.name} paint {Paint(car)}";

    /// <summary>
    /// A snapshot of the direct children in sibling order, so the caller can search them without
    /// touching the live list.
    /// </summary>
    static Transform[] Children(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild).ToArray();

    static GameObject Child(string name, GameObject parent, params Type[] types)
    {
        // In the stub, the only type in types that matters is RectTransform, which gives the
        // object that kind of transform.
        var go = new GameObject(name, types);
        go.transform.SetParent(parent.transform);
        // SetParent keeps the world position, which is the origin for a new object. Resetting the
        // local position afterwards puts the child exactly on its parent.
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    static Text Label(string name, GameObject parent) => Child(name, parent).AddComponent<Text>();

    // Front, Back and Roof hold two parts each, each painted where its material is "Body".
    static GameObject CarObject(string name, GameObject parent)
    {
        GameObject car = Child(name, parent);
        // The "Car" tag is copied into every Instantiate of this template.
        car.tag = "Car";
        car.AddComponent<Car>().price_multiplier = 1;
        foreach (string group in new[] { "Front", "Back", "Roof" })
        {
            GameObject g = Child(group, car);
            for (int i = 0; i < 2; i++)
                Child(group + i, g).AddComponent<MeshRenderer>().materials = new[] { new Material("Body"), new Material("Glass") };
        }
        return car;
    }

    static void Map()
    {
        // The MainCamera tag is what Camera.main looks for. Placed 20 up over the origin, it puts
        // world (0, 0) at the screen centre.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 20, 0);

        // Prefabs lie under an inactive object, out of the running scene.
        var prefabs = new GameObject("Prefabs");
        // Objects under this inactive root never start and are skipped by tag and type lookups.
        // Instantiate makes copies with no parent, though, so a copied Human comes out active.
        prefabs.SetActive(false);
        var lines = Child("Speech", prefabs).AddComponent<speech>();
        lines.text = new[] { "Nice car!", "How much is this one?", "I could use a coffee.", "Just looking." };
        GameObject human = Child("Human", prefabs);
        human.tag = "Human";
        var h = human.AddComponent<Human>();
        h.animator = human.AddComponent<Animator>();
        h.speech_asset = lines;
        human.AddComponent<NavMeshAgent>();

        var gm = new GameObject("GameManager").AddComponent<GameManager>();
        gm.humans_prefabs = new[] { human };
        gm.cars_prefabs = new[] { CarObject("Car", prefabs) };
        gm.cars = new GameObject[0];
        gm.humans = new GameObject[0];
        var parking = new GameObject("Parking");
        gm.parking = parking.transform;
        for (int i = 0; i < 4; i++)
        {
            GameObject lot = Child("Lot" + i, parking);
            lot.tag = "Lot";
            // The box's top is at y 0.1. A click at (520, 360) casts a ray from x (520 - 640) / 20
            // = -6, z 0, which falls within lot 0's half-width of 1.5.
            lot.AddComponent<BoxCollider>().size = new Vector3(3, 0.2f, 5);
            // Lots sit at x -6, -2, 2 and 6. The 4-unit spacing against 3-unit-wide boxes leaves a
            // 1-unit gap between neighbours.
            lot.transform.position = new Vector3(i * 4 - 6, 0, 0);
            var marker = Child("Marker", lot).AddComponent<Scale_Animation>();
            // The tests expect x and z to pulse between 1 and 1.2 with these values, while y stays
            // at 1.
            marker.directions = new Vector3(1, 0, 1);
            marker.pulse_scale = 0.2f;
            marker.pulse_speed = 1;
        }
        var spawns = new GameObject("HumanSpawns");
        gm.human_spawns = spawns.transform;
        Child("Spawn0", spawns).transform.position = new Vector3(-12, 0, -10);
        Child("Spawn1", spawns).transform.position = new Vector3(12, 0, -10);

        var canvas = new GameObject("Canvas");
        var ui = canvas.AddComponent<UI>();
        ui.canvas_scaler = canvas.AddComponent<CanvasScaler>();
        ui.canvas_scaler.referenceResolution = new Vector2(1280, 720);
        ui.game_manager = gm;
        ui.bank_text = Label("bank", canvas);
        ui.money_text = Label("money", canvas);
        // A clear colour keeps the money label invisible until the first money animation sets it.
        ui.money_text.color = Color.clear;
        ui.positive_color = new Color(0, 1, 0);
        ui.negative_color = new Color(1, 0, 0);
        // The bubble is built with a RectTransform so that its anchoredPosition exists for Show
        // and for the bubble test.
        ui.dialog_prefab = Child("Bubble", canvas, typeof(RectTransform));
        Label("speech", ui.dialog_prefab);
        ui.dialog_prefab.SetActive(false);
        ui.car_buy_dialog = Child("BuyDialog", canvas);
        ui.condition_text = Label("condition", ui.car_buy_dialog);
        ui.price_text = Label("price", ui.car_buy_dialog);
        ui.rarity_text = Label("rarity", ui.car_buy_dialog);
        ui.car_cam = Child("CarCam", canvas);
        ui.car_cam.transform.position = new Vector3(0, 0, 50);
        ui.preview_car = CarObject("PreviewCar", ui.car_cam);
        ui.car_dialog = Child("CarDialog", canvas);
        ui.set_condition_text = Label("set_condition", ui.car_dialog);
        ui.set_price_text = Label("set_price", ui.car_dialog);
        // The Repair parent lets the tests check whether the repair panel is shown, through
        // repair_price_text.transform.parent.
        ui.repair_price_text = Label("repair_price", Child("Repair", ui.car_dialog));
        ui.pause_menu = Child("PauseMenu", canvas);
        Label("paused", ui.pause_menu).text = "Paused";
        // These start hidden; only the game's UI methods show them.
        foreach (GameObject hidden in new[] { ui.car_buy_dialog, ui.car_cam, ui.car_dialog, ui.pause_menu })
            hidden.SetActive(false);

        new GameObject("CoffeeMachine").AddComponent<Coffee_Machine>();
    }
}
