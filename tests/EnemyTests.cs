/*
 * Drives skeleton and boss scripts frame by frame after StartGame, placing enemies beside the
 * player by hand and counting time in frames; the 300- and 180-frame rests for 5 s and 3 s mean 60
 * frames a second. It covers the roam, chase and attack cycles, damage, healing and death, and
 * weapon contact in both directions.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class EnemyTests : GameTest
{
    /// <summary>Puts the enemy at the player's side, offset along z and facing the player.</summary>
    static void Face(GameObject enemy, float distance)
    {
        // A negative distance puts the enemy on the player's −z side; the rotation then points it
        // straight at the player.
        var at = Player.transform.position + new Vector3(0, 0, distance);
        enemy.transform.position = at;
        enemy.transform.rotation = Quaternion.LookRotation(Player.transform.position - at);
    }

    [Fact]
    public void SkeletonRoamsThenChasesThenAttacksEveryTwoSeconds()
    {
        StartGame();
        var skeleton = Tagged("Enemy")[0];
        var agent = skeleton.GetComponent<NavMeshAgent>();
        var animator = skeleton.GetComponent<Animator>();
        agent.enabled = skeleton.GetComponent<EnemyBehaviour>().enabled = animator.enabled = true;
        Frames(1);
        Assert.True(skeleton.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal(0.2f, agent.speed);
        Assert.True(animator.GetBool("walking"));

        skeleton.SendMessage("playFootstep");
        Assert.True(Played(skeleton.GetComponent<EnemyHealth>(), Inventory.skeletonFootstepSounds[0]));

        Face(skeleton, -0.9f);
        // Still 0.9 away but turned to 50° yaw, where facing the player would be 0°, so it keeps
        // the 0.2 roaming speed until turned back.
        skeleton.transform.rotation = Quaternion.Euler(0, 50, 0);
        Frames(1);
        Assert.Equal(0.2f, agent.speed);
        Face(skeleton, -0.9f);
        Frames(1);
        Assert.Equal(0.6f, agent.speed);
        Assert.True(animator.GetBool("chasing"));
        Frames(60);
        // After 60 frames, one second, of chasing at 0.6 it stops 0.25–0.3 from the player and has
        // attacked once.
        Assert.InRange(Vector3.Distance(skeleton.transform.position, Player.transform.position), 0.25f, 0.3f);
        Assert.True(agent.isStopped);
        Assert.Equal(new[] { "attackPlayer" }, animator.triggers);
        Assert.True(Played(skeleton.GetComponent<EnemyHealth>(), Inventory.skeletonAttackSounds[0]));
        Frames(100);
        Assert.Single(animator.triggers);
        // Two seconds is 120 frames: no second attack comes in the next 100 frames, and one does
        // within 25 more.
        Frames(25);
        Assert.Equal(2, animator.triggers.Count);
    }

    [Fact]
    public void BossChasesAndThrowsOrbsOrRings()
    {
        StartGame();
        var boss = Assert.Single(Tagged("Boss"));
        var agent = boss.GetComponent<NavMeshAgent>();
        var animator = boss.GetComponent<Animator>();
        agent.enabled = boss.GetComponent<BossBehaviour>().enabled = true;
        Frames(1);
        Assert.True(boss.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal(0.2f, agent.speed);

        // Placed 1.9 away on +z and facing the player, the boss chases and throws in that same
        // frame.
        Face(boss, 1.9f);
        Frames(1);
        Assert.Equal(0.6f, agent.speed);
        Assert.Equal(new[] { "attackPlayer" }, animator.triggers);
        var orb = Assert.Single(Tagged("Orb"));
        // Compared to one decimal place: the orb starts at the z of the boss's second child and
        // flies toward −z, where the player is.
        Assert.Equal(boss.transform.GetChild(1).position.z, orb.transform.position.z, 1);
        Assert.True(orb.GetComponent<Rigidbody>().velocity.z < -0.9f);
        Frames(120);
        Assert.True(orb == null);
        Assert.Single(animator.triggers);
        Frames(65);
        // The second attack came within 120 + 65 = 185 frames but not 121, fitting the 180–182
        // frame rest after a basic attack.
        Assert.Equal(2, animator.triggers.Count);

        // At 5 health two draws in three are a ring attack, which rests 5 s; a basic one rests 3 s.
        boss.GetComponent<EnemyHealth>().currentHealth = 5;
        var attacks = new System.Collections.Generic.List<(int frame, string kind)>();
        for (int frame = 0; frame < 1500; frame++)
        {
            int seen = animator.triggers.Count;
            Frames(1);
            if (animator.triggers.Count > seen) attacks.Add((frame, animator.triggers[^1]));
        }
        Assert.Contains(attacks, a => a.kind == "ringAttack");
        for (int i = 1; i < attacks.Count; i++)
        {
            int rest = attacks[i - 1].kind == "ringAttack" ? 300 : 180;
            Assert.InRange(attacks[i].frame - attacks[i - 1].frame, rest, rest + 2);
        }
    }

    [Fact]
    public void EnemiesTakeDamageAndDie()
    {
        StartGame();
        var skeletons = Tagged("Enemy");
        var health = skeletons[0].GetComponent<EnemyHealth>();
        health.TakeDamage(1);
        // 3 − 1 = 2, and healing 5 then stops at 3, so a skeleton's health is capped at its
        // starting 3.
        Assert.Equal(2, health.currentHealth);
        Assert.True(Played(health, Inventory.skeletonHurtSounds[0]));
        health.Heal(5);
        Assert.Equal(3, health.currentHealth);

        foreach (var skeleton in skeletons) skeleton.GetComponent<EnemyHealth>().TakeDamage(3);
        Assert.False(skeletons[0].GetComponent<EnemyBehaviour>().enabled || skeletons[0].GetComponent<Animator>().enabled
            || skeletons[0].GetComponent<NavMeshAgent>().enabled);
        var parts = Field<System.Collections.Generic.List<GameObject>>(health, "bodyParts");
        Assert.All(parts, part => Assert.NotEqual(Vector3.zero, part.GetComponent<Rigidbody>().velocity));
        Assert.True(Played(health, Inventory.skeletonDeathSounds[0]));
        Assert.InRange(Tagged("HealPotion").Length, 1, 4);
        // Dead skeletons are still present after 41 frames and all gone after 44.
        Frames(41);
        Assert.True(skeletons[0] != null);
        Frames(3);
        Assert.All(skeletons, s => Assert.True(s == null));

        var boss = Tagged("Boss")[0];
        // One sword hit leaves the boss at 9 in the next test, so it starts at 10 and this is
        // exactly enough to kill it.
        boss.GetComponent<EnemyHealth>().TakeDamage(10);
        Assert.True(Inventory.bossKilled);
        Assert.False(boss.GetComponent<BossBehaviour>().enabled);
    }

    [Fact]
    public void WeaponsHitTheirTargetsOncePerFourTenths()
    {
        StartGame();
        var skeleton = Tagged("Enemy")[0];
        var health = skeleton.GetComponent<EnemyHealth>();
        void Touch(GameObject target, Vector3 at)
        {
            // Moving the target far off for a frame, then back for one frame, makes each call a
            // fresh touch rather than a continued one.
            target.transform.position = new Vector3(100, 100, 100);
            Frames(1);
            target.transform.position = at;
            Frames(1);
        }
        Touch(skeleton, Sword.transform.position - new Vector3(0, 0.3f, 0));
        Assert.Equal(2, health.currentHealth);
        Touch(skeleton, Sword.transform.position - new Vector3(0, 0.3f, 0));
        Assert.Equal(2, health.currentHealth);
        // 24 frames is 0.4 s, so the sword may hit again before the boss is touched.
        Frames(24);
        var boss = Tagged("Boss")[0];
        Touch(boss, Sword.transform.position - new Vector3(0, 0.5f, 0));
        Assert.Equal(9, boss.GetComponent<EnemyHealth>().currentHealth);

        // A skeleton's weapon, shown once it wakes, hurts the player.
        skeleton.transform.GetChild(0).gameObject.SetActive(true);
        // Facing +z from 0.2 behind the player, the skeleton's weapon meets the player and takes
        // its health to 9.
        skeleton.transform.rotation = Quaternion.identity;
        Touch(skeleton, Player.transform.position - new Vector3(0, 0, 0.2f));
        Assert.Equal(9f, Inventory.currentHealth);
    }
}
