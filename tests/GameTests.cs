// One short test a job, through the example's scenes and typed commands, then the rules the jobs
// rest on. Each test starts a new game on the map.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from the map of a new game.
    /// PlayerPrefs is a static, file-backed store shared by all tests, and the New_game test below
    /// expects NewGame to wipe it.
    /// </summary>
    public GameTests()
    {
        // Start queues the menu and builds it. The press then runs one frame in which Menu.NewGame
        // loads the map, which is built at that frame's end.
        Host.Start();
        Do("press Menu.NewGame");
    }

    /// <summary>
    /// Each of these is looked up again on every use because a scene load destroys the old objects;
    /// a kept reference would then compare equal to null.
    /// </summary>
    static UI ui => Object.FindObjectOfType<UI>();
    static GameManager gm => Object.FindObjectOfType<GameManager>();
    static int Cash => PlayerPrefs.GetInt("Cash");

    static void Do(params string[] commands)
    {
        foreach (string command in commands)
            Host.Command(command);
    }

    // Lot i's screen point, as `show` prints it.
    static void Click(int lot) => Do($"click {520 + 80 * lot} 360");

    /// <summary>
    /// Returns the car parked in that lot, or null for an empty lot.
    /// </summary>
    static Car Lot(int lot) => Host.ParkedCar(gm.parking.GetChild(lot));

    // Buys a car through the buy dialog, with the preview's price, condition and rarity set.
    static Car Park(int lot, int price, float condition, float rarity)
    {
        // On an empty lot the click opens the buy dialog with a newly rolled preview car, whose
        // values the next line overwrites.
        Click(lot);
        Car preview = ui.preview_car.GetComponent<Car>();
        (preview.price, preview.condition, preview.rarity) = (price, condition, rarity);
        Do("press UI.BuyCar");
        // Returns null when the purchase was refused, as the cash test relies on.
        return Lot(lot);
    }

    static Human Customer()
    {
        // Runs single frames until a customer is active, giving up after 3000 frames, which is 60
        // seconds of game time at 0.02 s a frame. If none ever appears, the indexing below throws.
        for (int i = 0; i < 3000 && GameObject.FindGameObjectsWithTag("Human").Length == 0; i++)
            Do("run 1");
        return GameObject.FindGameObjectsWithTag("Human")[0].GetComponent<Human>();
    }

    [Fact]
    public void New_game_wipes_the_save_and_opens_the_map_with_15000()
    {
        // Parking a car first leaves a save behind for the new game to wipe.
        Park(0, 4000, 0.5f, 1);
        Do("press UI.BackToMenu");
        Assert.Equal("menu", Engine.scene);
        Do("press Menu.NewGame");
        Assert.Equal("map", Engine.scene);
        Assert.Equal("15000", ui.bank_text.text);
        Assert.Null(Lot(0));
        // A lot's child 0 is its marker, shown again once the lot is empty.
        Assert.True(gm.parking.GetChild(0).GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void Play_rebuilds_the_saved_cash_and_cars_with_their_look()
    {
        Car bought = Park(1, 5000, 0.5f, 1);
        (int front, int back, int roof, Color paint) = (bought.front, bought.back, bought.roof, bought.paint_color);
        // Each press is its own frame. The menu built at the end of the first frame is therefore
        // loaded by the time Menu.Play is looked up.
        Do("press UI.BackToMenu", "press Menu.Play");
        // Reads 10000 because 15000 - 5000 was saved before leaving.
        Assert.Equal("10000", ui.bank_text.text);
        Car car = Lot(1);
        Assert.Equal((5000, 0.5f, 1f, front, back, roof), (car.price, car.condition, car.rarity, car.front, car.back, car.roof));
        Assert.Equal("Front" + front, Host.Part(car, "Front").gameObject.name);
        Assert.Equal("Roof" + roof, Host.Part(car, "Roof").gameObject.name);
        // Only the red, green and blue channels are compared.
        Assert.Equal((paint.r, paint.g, paint.b), (Host.Paint(car).r, Host.Paint(car).g, Host.Paint(car).b));
    }

    [Fact]
    public void Game_start_sets_60_frames_and_1280_wide_with_the_monitors_aspect()
    {
        // Zeroing these shows the values below were set when the game started, not left over from
        // the stub's 1920 by 1080 defaults.
        Screen.width = Screen.height = Application.targetFrameRate = 0;
        Do("press UI.BackToMenu", "press Menu.Play");
        // 1280 wide at the monitor's 1920:1080 aspect gives 1280 × 1080 / 1920 = 720.
        Assert.Equal((60, 1280, 720), (Application.targetFrameRate, Screen.width, Screen.height));
    }

    [Fact]
    public void Pause_menu_shows_hides_exits_and_goes_back_to_the_menu()
    {
        Do("press UI.Pause");
        Assert.True(ui.pause_menu.activeSelf);
        Do("press UI.Continue");
        Assert.False(ui.pause_menu.activeSelf);
        // Exit only sets Engine.quit; Command still runs later presses, so the test can go on.
        Do("press UI.Exit");
        Assert.True(Engine.quit);
        Do("press UI.BackToMenu");
        Assert.Equal("menu", Engine.scene);
        // Clearing quit lets the next assertion show that Menu.Exit set it on its own.
        Engine.quit = false;
        Do("press Menu.Exit");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void Buying_parks_the_preview_car_in_the_lot()
    {
        Click(2);
        Car preview = ui.preview_car.GetComponent<Car>();
        Assert.True(ui.car_buy_dialog.activeSelf && ui.car_cam.activeSelf);
        // The price text is the plain integer, and the condition text is the percentage with no
        // decimals followed by "%".
        Assert.Equal(preview.price.ToString(), ui.price_text.text);
        Assert.Equal((preview.condition * 100).ToString("F0") + "%", ui.condition_text.text);
        // Setting -1 makes the reroll visible: only a new roll can give a positive price.
        preview.price = -1;
        Do("press UI.NextCar");
        Assert.True(preview.price > 0);
        preview.price = 4000;
        (int front, int back, int roof, Color paint) = (preview.front, preview.back, preview.roof, preview.paint_color);
        Do("press UI.BuyCar");

        Car car = Lot(2);
        Assert.Equal((4000, front, back, roof), (car.price, car.front, car.back, car.roof));
        Assert.Equal(paint.g, Host.Paint(car).g);
        // 15000 - 4000 = 11000. The money label shows the spend as "- 4000".
        Assert.Equal((11000, "11000", "- 4000"), (Cash, ui.bank_text.text, ui.money_text.text));
        Assert.False(gm.parking.GetChild(2).GetChild(0).gameObject.activeSelf);
        Assert.False(ui.car_buy_dialog.activeSelf);

        // A second purchase and a reprice rebuild the lots; the preview car stays.
        Park(3, 1000, 0.5f, 1);
        Do("press UI.SetCarPrice 1");
        Click(0);
        // The preview car must survive the lots being rebuilt, which checks the overloaded ==
        // against destroyed objects.
        Assert.True(ui.preview_car != null && ui.car_buy_dialog.activeSelf);
        Do("press UI.CloseCarDialog");
        Assert.False(ui.car_buy_dialog.activeSelf || ui.car_cam.activeSelf);
    }

    [Fact]
    public void Buying_and_repairing_need_enough_cash()
    {
        // 15001 is one more than the 15000 on hand, so nothing is bought. Cash is unchanged and
        // the dialog stays open.
        Assert.Null(Park(0, 15001, 0.5f, 1));
        Assert.Equal(15000, Cash);
        Assert.True(ui.car_buy_dialog.activeSelf);
        Do("press UI.CloseCarDialog");

        Assert.NotNull(Park(0, 15000, 0.5f, 1));
        // Paying exactly 15000 is allowed and leaves 0.
        Assert.Equal(0, Cash);
        Click(0);
        // With no cash, repairing leaves the saved condition at 0.5 and the repair panel still
        // shown.
        Do("press UI.RepairCar");
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("Lot0CarCondition"));
        Assert.True(ui.repair_price_text.transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void An_owned_lot_is_repriced_down_to_2000_and_repaired()
    {
        Park(0, 3000, 0.5f, 1);
        Click(0);
        Assert.True(ui.car_dialog.activeSelf);
        // The shown values are 50% condition, a price of 3000, and a repair cost of 2500.
        Assert.Equal(("50%", "3000", "-2500"), (ui.set_condition_text.text, ui.set_price_text.text, ui.repair_price_text.text));
        Do("press UI.SetCarPrice 1");
        Assert.Equal(("4000", 4000), (ui.set_price_text.text, Lot(0).price));
        // Each step moves the price by 1000 with a floor at 2000: 4000 → 3000 → 2000 → 2000.
        Do("press UI.SetCarPrice -1", "press UI.SetCarPrice -1", "press UI.SetCarPrice -1");
        Assert.Equal(("2000", 2000), (ui.set_price_text.text, Lot(0).price));

        Do("press UI.RepairCar");
        // 15000 - 3000 for the car - 2500 for the repair = 9500.
        Assert.Equal(("100%", 9500), (ui.set_condition_text.text, Cash));
        Assert.False(ui.repair_price_text.transform.parent.gameObject.activeSelf);
        Do("press UI.CloseSetCarDialog");
        Assert.False(ui.car_dialog.activeSelf);
        Assert.Equal(1f, Lot(0).condition);
    }

    [Fact]
    public void Clicking_an_owned_lot_with_R_held_empties_it_without_refund()
    {
        Park(1, 5000, 0.5f, 1);
        // R is held before the click so that GetKey(R) is true in the click's frame.
        Do("hold R");
        Click(1);
        Do("release R");
        Assert.Null(Lot(1));
        // The lot's save goes to 0, and cash stays at 15000 - 5000.
        Assert.Equal((0, 10000), (PlayerPrefs.GetInt("Lot1"), Cash));
        Assert.True(gm.parking.GetChild(1).GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void A_click_while_a_dialog_is_open_opens_no_other()
    {
        Park(0, 1000, 0.5f, 1);
        // Lot 1 is empty, so this opens the buy dialog. The click on lot 0 that follows must not
        // open the car dialog over it.
        Click(1);
        Click(0);
        Assert.False(ui.car_dialog.activeSelf);
        Do("press UI.CloseCarDialog");
        Click(0);
        Click(1);
        Assert.False(ui.car_buy_dialog.activeSelf);
    }

    [Fact]
    public void Rarity_labels_follow_the_thresholds()
    {
        Click(0);
        Car preview = ui.preview_car.GetComponent<Car>();
        preview.price_multiplier = 2;
        string[] labels = { "Common", "Not Rare", "Rare", "Very Rare!", "Insanely Rare!" };
        for (int i = 0; i < 40; i++)
        {
            Do("press UI.NextCar");
            // The level is the number of thresholds the rarity reaches. For example, 2.7 passes
            // 1.5 and 2.5, giving level 2 and "Rare".
            int level = new[] { 1.5f, 2.5f, 3.5f, 4.5f }.Count(threshold => preview.rarity >= threshold);
            Assert.Equal(labels[level], ui.rarity_text.text);
        }
    }

    [Fact]
    public void Customers_spawn_at_the_spawn_points_up_to_the_cap()
    {
        Park(0, 10000, 0.2f, 0);
        int most = 0;
        var seen = new System.Collections.Generic.HashSet<GameObject>();
        // 2500 frames is 50 seconds of game time.
        for (int i = 0; i < 2500; i++)
        {
            Do("run 1");
            GameObject[] humans = GameObject.FindGameObjectsWithTag("Human");
            most = Math.Max(most, humans.Length);
            // seen.Add is true only for a human not seen before. Each customer is therefore
            // checked in its first frame, when it must stand exactly on a spawn point.
            foreach (GameObject h in humans.Where(seen.Add))
                Assert.Contains(h.transform.position, Enumerable.Range(0, 2).Select(s => gm.human_spawns.GetChild(s).position));
        }
        Assert.Equal(5 + 1, most);
        // 15000 - 10000: cash unchanged means no sale happened during the run.
        Assert.Equal(5000, Cash);
    }

    [Fact]
    public void A_customer_buys_a_car_it_likes_and_can_afford()
    {
        Car car = Park(0, 10000, 1, 4);
        Human human = Customer();
        // The customer's balance and car timer are overwritten, and it is moved onto the car, so
        // only the purchase itself is left to happen.
        human.balance = 100000;
        human.car_timer = 4;
        human.transform.position = car.transform.position;
        // The human and the car compare equal to null once they are destroyed, which ends the
        // loop.
        for (int i = 0; i < 200 && human != null; i++)
            Do("run 1");
        Assert.True(human == null && car == null);
        // 5000 + 10000 for the sale, shown as "+ 10000".
        Assert.Equal((15000, "15000", "+ 10000"), (Cash, ui.bank_text.text, ui.money_text.text));
        Assert.Equal(0, PlayerPrefs.GetInt("Lot0"));
        Assert.True(gm.parking.GetChild(0).GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void A_customer_never_buys_the_preview_car_and_rolls_again_at_each_new_car()
    {
        Car car = Park(0, 10000, 1, 4);
        // Clicking the empty lot 1 opens the buy dialog, making the preview car active and
        // targetable.
        Click(1);
        Human human = Customer();
        human.balance = 100000;
        (human.selected_car, human.car_timer, human.transform.position) = (ui.preview_car, 4, ui.preview_car.transform.position);
        Do("run 100");
        // After 100 frames aimed at the preview, no money has moved and the preview still exists.
        Assert.True(Cash == 5000 && ui.preview_car != null);
        Do("press UI.CloseCarDialog");
        (human.selected_car, human.buy_check, human.car_timer) = (car.gameObject, true, 0);
        // One frame lets the customer roll for the real car before it is moved next to it.
        Do("run 1");
        (human.car_timer, human.transform.position) = (4, car.transform.position);
        for (int i = 0; i < 200 && human != null; i++)
            Do("run 1");
        Assert.Equal(15000, Cash);
    }

    [Fact]
    public void A_customer_whose_life_ran_out_leaves_by_its_exit()
    {
        Park(0, 10000, 0.2f, 0);
        Human human = Customer();
        Vector3 exit = human.exit.position, last = default;
        // Letting 100 frames pass lets the customer set off before its life timer is cut to almost
        // nothing.
        Do("run 100");
        human.life_timer = 0.01f;
        for (int i = 0; i < 2000 && human != null; i++)
        {
            // The position is recorded before each frame, so after the loop it is where the
            // customer stood in the frame before it vanished.
            last = human.transform.position;
            Do("run 1");
        }
        Assert.True(human == null);
        Assert.True(Vector3.Distance(last, exit) < 2.1f);
    }

    [Fact]
    public void A_speaking_customer_has_a_bubble_at_its_screen_point()
    {
        Park(0, 10000, 0.2f, 0);
        Human human = Customer();
        (human.speak_timer, human.speech) = (1, "Hello there");
        Do("run 2");
        // A customer's bubble is the dialog at the same index as the customer in gm.humans.
        GameObject bubble = ui.dialogs[Array.IndexOf(gm.humans, human.gameObject)];
        Assert.True(bubble.activeSelf);
        Assert.Equal("Hello there", bubble.transform.GetChild(0).GetComponent<Text>().text);
        Vector3 screen = Camera.main.WorldToScreenPoint(human.transform.position);
        Vector2 at = bubble.GetComponent<RectTransform>().anchoredPosition;
        // The bubble must sit within 2 pixels of the customer's screen point.
        Assert.True(Math.Abs(at.x - screen.x) < 2 && Math.Abs(at.y - screen.y) < 2);
        human.speak_timer = 0;
        Do("run 2");
        Assert.False(bubble.activeSelf);
    }

    [Fact]
    public void The_animator_speed_follows_the_agent_velocity()
    {
        Park(0, 10000, 0.2f, 0);
        Human human = Customer();
        Do("run 1");
        // The agent's velocity is its last step times 50. At the default speed of 3.5 and away
        // from the goal, that is a magnitude of 3.5.
        float velocity = human.agent.velocity.magnitude;
        Do("run 1");
        Assert.True(velocity > 0);
        // One frame later the animator runs at 1.6 times that, for example 3.5 × 1.6 = 5.6,
        // compared to four decimals.
        Assert.Equal(velocity * 1.6f, human.animator.speed, 4);
    }

    [Fact]
    public void The_money_text_shows_the_amount_then_fades_and_shrinks()
    {
        Do("press UI.AddedMoney 500");
        Assert.Equal(("+ 500", ui.positive_color, 1.2f), (ui.money_text.text, ui.money_text.color, ui.money_text.transform.localScale.x));
        // 10 frames is 0.2 seconds. The label should have started fading and shrinking but not
        // finished.
        Do("run 10");
        Assert.InRange(ui.money_text.color.a, 0.9f, 0.99f);
        Assert.InRange(ui.money_text.transform.localScale.x, 1.01f, 1.1f);
        Do("press UI.SpentMoney 300");
        Assert.Equal(("- 300", ui.negative_color), (ui.money_text.text, ui.money_text.color));
    }

    [Fact]
    public void Number_keys_play_the_money_animation_and_keep_the_cash()
    {
        Do("key Alpha1");
        // The text is a minus sign with a number from 100 to 999, with no leading zero.
        Assert.Matches("^- [1-9][0-9]{2}$", ui.money_text.text);
        Do("key Alpha2");
        Assert.Matches(@"^\+ [1-9][0-9]{2}$", ui.money_text.text);
        // The number keys only play the animation; cash and the bank text stay at 15000.
        Assert.Equal((15000, "15000"), (Cash, ui.bank_text.text));
    }

    [Fact]
    public void Coffee_runs_out_by_tenths_and_is_refilled()
    {
        var machine = Object.FindObjectOfType<Coffee_Machine>();
        Do("press Coffee_Machine.BuyCoffee");
        // One purchase takes a tenth: 1 → 0.9.
        Assert.Equal(0.9f, machine.coffee_level, 5);
        for (int i = 0; i < 11; i++)
            Do("press Coffee_Machine.BuyCoffee");
        // Twelve purchases in all; the level must end at or just below zero, not at -0.2, which
        // twelve full tenths would give.
        Assert.True(machine.coffee_level <= 0 && machine.coffee_level > -0.1f);
        Do("press Coffee_Machine.RefillCoffee");
        Assert.Equal(1f, machine.coffee_level);
    }

    [Fact]
    public void The_empty_lot_marker_pulses_between_1_and_1_2()
    {
        Transform marker = gm.parking.GetChild(0).GetChild(0);
        // The starting low and high values lie outside any expected scale, so the first frame
        // replaces both.
        float low = 2, high = 0;
        for (int i = 0; i < 100; i++)
        {
            Do("run 1");
            // Each frame, y stays 1 and z equals x.
            Assert.Equal((1f, marker.localScale.x), (marker.localScale.y, marker.localScale.z));
            (low, high) = (Math.Min(low, marker.localScale.x), Math.Max(high, marker.localScale.x));
        }
        // In 100 frames, 2 seconds, the scale must come near both ends, 1 and 1.2, without going
        // over 1.2.
        Assert.True(low < 1.02f && high > 1.18f && high <= 1.2f);
    }
}
