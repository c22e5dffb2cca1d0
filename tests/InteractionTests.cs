/*
 * Plays the dungeon's interactions through the running game and checks their effects: chest, door,
 * weapon shop, exit with its boss, and healing potion. Aim places an object straight ahead of the
 * player's head and runs a frame, after which Crosshair reads the crosshair's colour and prompt;
 * pressing F then acts on what is aimed at. The tests assert on played audio, colliders, enabled
 * components, inventory values and the Money saved in PlayerPrefs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class InteractionTests : GameTest
{
    /// <summary>Puts the target's collider 0.3 in front of the player's eyes, inside its cell.</summary>
    static void Aim(GameObject target)
    {
        // The offset runs along world z. Subtracting the collider's center places the collider's
        // middle, not the object's origin, 0.3 ahead; a center of (0, 1, 0) puts the origin 1
        // below that point.
        var head = GameObject.FindGameObjectWithTag("PlayerHead").transform.position;
        target.transform.position = head + new Vector3(0, 0, 0.3f) - target.GetComponent<BoxCollider>().center;
        Frames(1);
    }

    /// <summary>
    /// Returns the colour alone when no prompt is shown, else the colour, a space and the prompt.
    /// Both go through Color's RGBA text, which the expected strings build in the same way.
    /// </summary>
    static string Crosshair => Scenes.interactText.gameObject.activeSelf ? Scenes.crosshair.color + " " + Scenes.interactText.text : Scenes.crosshair.color + "";

    [Fact]
    public void ChestGivesAKeyAndCoinsOnce()
    {
        StartGame();
        var chest = Tagged("Chest")[0];
        var marker = Field<GameObject>(chest.GetComponent<OpenChest>(), "keyMiniMap");
        var lid = chest.transform.GetChild(0);
        // The chest is placed 0.1 below the sword so that the two meet; the single frame after
        // this is what opens the chest.
        chest.transform.position = Sword.transform.position - new Vector3(0, 0.1f, 0);
        Frames(1);
        Assert.True(chest.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(1, Inventory.keysCollected);
        int money = PlayerPrefs.GetInt("Money");
        Assert.InRange(money, 10, 99);
        var coins = Field<ParticleSystem>(chest.GetComponent<OpenChest>(), "coinParticles");
        Assert.True(coins.isPlaying);
        // The particle rate is tied to the balance: a balance of 40 expects a rate of 50.
        Assert.Equal(money + 10, coins.emission.rateOverTime);
        Frames(30);
        // After 30 frames the lid is partly open, between 30 and 60 degrees from identity.
        Assert.InRange(Quaternion.Angle(lid.rotation, Quaternion.identity), 30f, 60f);

        // A second touch must not give another key or more money.
        chest.transform.position = Sword.transform.position - new Vector3(0, 0.1f, 0);
        Frames(1);
        Assert.Equal(1, Inventory.keysCollected);
        Assert.Equal(money, PlayerPrefs.GetInt("Money"));
        Frames(90);
        // After 90 more frames the chest and its map marker are expected to be destroyed, compared
        // with null as destroyed Unity objects are.
        Assert.True(chest == null && marker == null);
    }

    [Fact]
    public void AllKeysMeansExactlyMaxKeys()
    {
        var inventory = ScriptableObject.CreateInstance<PlayerInventory>();
        inventory.maxKeys = 5;
        inventory.keysCollected = 4;
        // hasAllKeys holds only at exactly maxKeys: false at 4 of 5, true at 5, and false again at
        // 6.
        Assert.False(inventory.hasAllKeys);
        inventory.CollectKey();
        Assert.True(inventory.hasAllKeys);
        inventory.CollectKey();
        Assert.False(inventory.hasAllKeys);
    }

    [Fact]
    public void FOpensTheDoorShowsItsRoomAndWakesSkeletonsNearby()
    {
        StartGame();
        var rooms = Generator.roomObjects;
        // Only a door whose parentDoor is in one of the generator's room lists is taken, so that
        // the room it shows can be found.
        var door = Tagged("Door").First(d => rooms.Values.Any(list => list.Contains(d.GetComponent<DoorInfo>().parentDoor)));
        var room = rooms.Values.First(list => list.Contains(door.GetComponent<DoorInfo>().parentDoor));
        Aim(door);
        Assert.Equal(Color.green + " Open (F)", Crosshair);

        var skeletons = Tagged("Enemy");
        // One skeleton is 3 units from the door and one is 6 away; the first must wake and the
        // second stay disabled.
        skeletons[0].transform.position = door.transform.position + new Vector3(3, 0, 0);
        skeletons[1].transform.position = door.transform.position + new Vector3(6, 0, 0);
        var closed = door.transform.rotation;
        Press(KeyCode.F);
        Assert.True(door.GetComponent<AudioSource>().isPlaying);
        Assert.False(door.GetComponent<Collider>().enabled);
        var shown = Tagged("Deco");
        Assert.NotEmpty(shown);
        Assert.All(shown, deco => Assert.Contains(deco.transform.parent.gameObject, room));
        Assert.True(skeletons[0].GetComponent<EnemyBehaviour>().enabled && skeletons[0].GetComponent<NavMeshAgent>().enabled
            && skeletons[0].GetComponent<Animator>().enabled);
        Assert.False(skeletons[1].GetComponent<EnemyBehaviour>().enabled);
        Frames(200);
        // Quaternion.Angle returns 0 once the dot exceeds 0.999999, so this check tolerates float
        // error in the final 90-degree turn.
        Assert.Equal(0f, Quaternion.Angle(door.transform.rotation, closed * Quaternion.Euler(0, 90, 0)));
    }

    [Fact]
    public void FBuysTheWeaponLookedAt()
    {
        StartGame();
        var shop = Tagged("WeaponToBuy").First(w => w.GetComponent<BuyWeapon>().weaponCost == 100);
        Aim(shop);
        Assert.Equal(Color.yellow + " Buy (F) 100", Crosshair);
        // Money is set after aiming; buying at cost 100 with 150 must leave 50.
        PlayerPrefs.SetInt("Money", 150);
        Press(KeyCode.F);
        Assert.Same(Field<AudioClip>(shop.GetComponent<BuyWeapon>(), "buySound"), shop.GetComponent<AudioSource>().clip);
        Assert.Equal(50, PlayerPrefs.GetInt("Money"));
        var weapons = GameObject.FindGameObjectWithTag("WeaponPosition").transform;
        // The bought weapon replaces the first weapon child: child 0 goes off and child 1 comes
        // on.
        Assert.False(weapons.GetChild(0).gameObject.activeSelf);
        Assert.True(weapons.GetChild(1).gameObject.activeSelf);
        Assert.Equal(0.8f, Inventory.attackSpeed);
        Assert.Equal(PlayerInventory.WeaponType.Axe, Inventory.weaponType);
    }

    [Fact]
    public void TheExitNeedsAllKeysThenWakesTheBoss()
    {
        StartGame();
        var exit = Tagged("Exit")[0];
        var boss = Tagged("Boss")[0];
        Aim(exit);
        Assert.Equal(Color.red + " Open (F)", Crosshair);
        boss.transform.position = exit.transform.position + new Vector3(2, 0, 0);
        // Without all keys, F must change nothing: the exit collider stays on, the boss stays off,
        // and all five enemies remain.
        Press(KeyCode.F);
        Assert.True(exit.GetComponent<Collider>().enabled);
        Assert.False(boss.GetComponent<BossBehaviour>().enabled);
        Assert.Equal(5, Tagged("Enemy").Length);

        Inventory.keysCollected = Inventory.maxKeys;
        Press(KeyCode.F);
        Assert.Same(Field<AudioClip>(Object.FindAnyObjectByType<OpenDoor>(), "bossMusic"), Music.clip);
        Assert.True(Music.isPlaying);
        Assert.False(exit.GetComponent<Collider>().enabled);
        Assert.True(boss.GetComponent<BossBehaviour>().enabled && boss.GetComponent<NavMeshAgent>().enabled);
        // Opening the exit with every key removes all enemies.
        Assert.Empty(Tagged("Enemy"));
    }

    [Fact]
    public void FDrinksAPotionUpToTheMaximum()
    {
        StartGame();
        var prefab = Field<GameObject>(Tagged("Enemy")[0].GetComponent<EnemyHealth>(), "healPotion");
        // Health starts one below the maximum, so the heal shows the cap: 9 becomes 10, not more.
        Inventory.currentHealth = 9;
        var potion = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        Aim(potion);
        Assert.Equal(Color.green + " Heal (F)", Crosshair);
        Press(KeyCode.F);
        Assert.Equal(10f, Inventory.currentHealth);
        Assert.True(potion == null);
        Assert.True(Camera.main.GetComponent<AudioSource>().isPlaying);

        // An enemy offers no interaction, giving a white crosshair and no prompt.
        Aim(Tagged("Enemy")[0]);
        Assert.Equal(Color.white + "", Crosshair);
    }

    [Fact]
    public void BuyingNeedsEnoughMoney()
    {
        StartGame();
        var axe = Tagged("WeaponToBuy").Select(w => w.GetComponent<BuyWeapon>()).First(b => b.weaponCost == 100);
        var source = axe.GetComponent<AudioSource>();
        PlayerPrefs.SetInt("Money", 99);
        // Called directly, with 99 against a cost of 100. The not-enough sound is set, and both
        // money and weapon stay unchanged.
        axe.OnBuyWeapon();
        Assert.Same(Field<AudioClip>(axe, "notEnoughMoneySound"), source.clip);
        Assert.Equal(99, PlayerPrefs.GetInt("Money"));
        Assert.Equal(PlayerInventory.WeaponType.Sword, Inventory.weaponType);
    }
}
