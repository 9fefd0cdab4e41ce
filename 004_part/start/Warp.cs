// The main game scene's objects for the other systems and the ending: the secret system's colour clouds and its way
// out, the enemy's homeworld with its props, the monsters' clone of the robot, the end credits and choices.
using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void Warp(SystemManager system, WalkControl robot, Transform ui)
    {
        SystemX x = system.systemX.GetComponent<SystemX>();
        x.cloudColours = new[] { Color.red, Color.green, Color.blue, Color.yellow };
        x.cloudPrefab = Trigger(Prefab("ColourCloud", typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(ColourCloud)));
        x.persistentParent = Go("Persistent", x).transform;
        Transform wormhole = Trigger(Go("Wormhole", x.persistentParent, typeof(Wormhole), typeof(SphereCollider))).transform;
        wormhole.localPosition = new Vector3(0f, 0f, 900f);
        wormhole.localScale = system.blackholePrefab.transform.localScale;

        // the enemy's homeworld: a planet in the middle of its system, big enough for its many props
        EnemyHomeworld home = system.enemyHomeworld;
        Planet(home.gameObject).transform.localScale = Vector3.one * 120f;
        home.GetComponent<PlanetoidSetup>().planetType.name = "Monster homeworld";
        home.ambienceRotator = Go("AmbienceRotator", home).transform;
        Go("Ambience", home.ambienceRotator);
        home.creditsParent = Go("Credits", home);
        for (int i = 1; i <= 3; i++) Go(i + "Credit", home.creditsParent, typeof(Animator));
        home.targetProp = FactoryProp("Target");
        home.targetProp.GetComponent<EnemyFactoryProp>().criticalHit = true;
        home.targetProp.transform.localScale = new Vector3(2f, 10f, 2f); // a tower up to the robot's body, 3.5 over its feet and more
        EnemyFactoryProp pad = FactoryProp("RechargePad").GetComponent<EnemyFactoryProp>(); // stood on, it refuels the robot
        pad.recharger = true;
        pad.destroyOnContact = false;
        pad.chargeGlow = Make<ParticleSystem>("ChargeGlow", pad);
        home.rareProps = new[] { FactoryProp("Rare"), pad.gameObject };
        home.genericProps = new[] { FactoryProp("Generic") };

        // the clone of the robot that the monsters send: a monster built as MonsterGenerator builds one
        MonsterGenerator monsters = roots.Find(g => g.name == "MonsterGenerator").GetComponent<MonsterGenerator>();
        monsters.jettomeroClone = Prefab("JettomeroClone", typeof(Monster));
        Monster clone = monsters.jettomeroClone.GetComponent<Monster>();
        clone.jettomeroClone = true;
        foreach (string part in new[] { "LowerBody", "UpperBody", "Head", "ArmLeft", "ArmRight", "FootLeft", "FootRight" })
        {
            Go(part, clone, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody)).layer = 10;
        }
        Transform t = clone.transform;
        clone.head = t.Find("Head").gameObject;
        Go("Mouth", clone.head);
        Go("HeadLower", clone.head);
        clone.feet = new[] { t.Find("FootLeft").gameObject, t.Find("FootRight").gameObject };
        clone.arms = new[] { t.Find("ArmRight").gameObject, t.Find("ArmLeft").gameObject };

        // the ending: the life choice, the black screen and the credits
        EndGameManager end = roots.Find(g => g.name == "EndGameManager").GetComponent<EndGameManager>();
        end.choicesUI = Go("Choices", ui, typeof(UIAnimator)).GetComponent<UIAnimator>();
        Make<Text>("Text", end.choicesUI).text = Localization.GetString("final_choice");
        end.blackScreen = Make<CanvasGroup>("BlackScreen", ui);
        end.credits = Array.ConvertAll(new int[3], i => Make<CanvasGroup>("Credits", ui));
        foreach (CanvasGroup group in new[] { end.blackScreen, end.credits[0], end.credits[1], end.credits[2] }) group.alpha = 0f;
        for (int i = 0; i < 3; i++) Make<Text>("Text", end.credits[i]).text = Localization.GetString("credits_" + i);
        CharacterJoint[] joints = Array.ConvertAll(new[] { robot.leftArm, robot.rightArm, robot.head }, g => g.GetComponent<CharacterJoint>());
        robot.selfDestructJointSets = new[] { new WalkControl.SelfDestructJointSet { joints = joints } };
    }

    // A prop of the enemy's factories: held still until hit
    static GameObject FactoryProp(string name)
    {
        GameObject g = Prefab(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody), typeof(EnemyFactoryProp));
        g.GetComponent<Rigidbody>().isKinematic = true;
        return g;
    }
}
