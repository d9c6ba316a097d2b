using EvmeTra.Game.Player;
using EvmeTra.UI.Camera;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>Scene 1, the tutorial match: the battle's objects with the tutor flag (an
    /// offline room), the intro video zone and the cut-scene director with what its parts use: a
    /// spawn point facing the move target, the two targets to shoot, the touch pads, the fades.</summary>
    public static class TutorialScene
    {
        public static void Build()
        {
            var manager = BattleScene.Manager(true);
            BattleScene.SpawnPoint(Team.All, Vector3.zero, Vector3.forward);

            var video = new GameObject("ASZone", typeof(PlayVideoClip));
            var tutor = new GameObject("CutScene_Tutor", typeof(CutScene_Tutor)).GetComponent<CutScene_Tutor>();
            tutor.ASZone = video.GetComponent<PlayVideoClip>();
            tutor.gameManager = manager;

            var parts = tutor.Part_Source = new CutScene_Tutor.part_Base_Source();
            parts.LandingSpotScene = Object.FindObjectOfType<LandingSpotController>();
            parts.FadeWhite = BattleScene.Part<CameraFade>(tutor, "FadeWhite", typeof(CanvasGroup), typeof(Image));
            parts.FadeBlack = BattleScene.Part<CameraFade>(tutor, "FadeBlack", typeof(CanvasGroup), typeof(Image));
            parts.target0 = BattleScene.Part<OffScreenTargetCanvas>(tutor, "target0", typeof(Image));
            parts.target1 = BattleScene.Part<OnScreenTargetCanvas>(tutor, "target1", typeof(Image));
            parts.target2 = BattleScene.Part<OnScreenTargetCanvas>(tutor, "target2", typeof(Image));
            parts.TopHint = BattleScene.Part<Animator>(tutor, "TopHint");
            parts.TopHint.gameObject.SetActive(false);
            parts.TopHintText = BattleScene.Label(parts.TopHint, "Hint", string.Empty).GetComponent<CytaVan.Core.LocalizationTextUI>();
            parts.BannetDecal = BattleScene.Part<SkinnedMeshManager>(tutor, "Bannet");
            BattleScene.Part<CharacterParts>(parts.BannetDecal, "Bones");
            // The device prompt closes on a tap; the pads show their help until touched.
            parts.ShowDevice = BattleScene.Part<Button>(tutor, "ShowDevice").gameObject;
            parts.ShowDevice.GetComponent<Button>().onClick.AddListener(tutor.HideDivice);
            var controls = manager.GetComponent<bl_RoomMenu>().PlayerControls.transform;
            parts.PlayerControlPanel = controls.gameObject;
            parts.PlayerControlJoystick_Left = Pad<UnityStandardAssets.CrossPlatformInput.LeftTouchPad>(controls, "MoveJoystick", () => tutor.MoveHelp(false));
            parts.PlayerControlJoystick_Right = Pad<TouchControlsKit.TCKTouchpad>(controls, "LookTouchpad", () => tutor.RotationHelp(false));

            tutor.Part0_Source = new CutScene_Tutor.part0_Source { MoveTarget_01 = Point(tutor, "MoveTarget_01", new Vector3(0f, 0f, 8f)), CurTopHint = "Look around with the right pad" };
            tutor.Part1_Source = new CutScene_Tutor.part1_Source { CurTopHint = "Walk to the marker" };
            tutor.Part2_Source = new CutScene_Tutor.part2_Source { CurTopHint = "Shoot both targets", target1 = Target("Target1", 14f), target2 = Target("Target2", 18f) };
            // The tutor bots stand beside the spawn point, one on each of their points; they
            // neither trace nor fire.
            var botSpawn = new GameObject("BotSpawn");
            var points = new[] { Point(tutor, "BotSpawnPoint0", new Vector3(-6f, 0f, 2f)), Point(tutor, "BotSpawnPoint1", new Vector3(6f, 0f, 2f)) };
            var bots = System.Array.ConvertAll(points, p => TutorBot(botSpawn.transform, p));
            tutor.Part3_Source = new CutScene_Tutor.part3_Source { Bot = bots[0].gameObject, BotSpawnPoints = points, BotSpawn = botSpawn, BotAnimator = bots[0].GetComponent<bl_PlayerAnimator>() };
        }

        /// <summary>A tutor bot at its point, facing the way the player does: a character with its
        /// sync, health and animator.</summary>
        private static bl_AITutor TutorBot(Transform parent, Transform point)
        {
            var bot = new GameObject("TutorBot", typeof(PhotonView), typeof(CapsuleCollider), typeof(bl_AISync), typeof(bl_AITutor),
                typeof(bl_PlayerDamageManager), typeof(bl_PlayerAnimator), typeof(Customization));
            bot.transform.SetParent(parent, false);
            bot.transform.position = point.position;
            bot.GetComponent<CapsuleCollider>().center = Vector3.up;
            var sync = bot.GetComponent<bl_AISync>();
            sync.m_PlayerAnimation = bot.GetComponent<bl_PlayerAnimator>();
            sync.customization = bot.GetComponent<Customization>();
            Inspector.Set(sync.customization, "networkModelContainer", bot.transform);
            return bot.GetComponent<bl_AITutor>();
        }

        /// <summary>A target on a stand, in line with the move target: it breaks when shot.</summary>
        private static Transform Target(string name, float distance)
        {
            var target = new GameObject(name, typeof(CapsuleCollider), typeof(DestructibleTargetFire));
            target.transform.position = new Vector3(0f, 2f, distance);
            target.GetComponent<DestructibleTargetFire>().Target = target.GetComponent<CapsuleCollider>();
            return target.transform;
        }

        private static Transform Point(Component parent, string name, Vector3 position)
        {
            var point = new GameObject(name).transform;
            point.SetParent(parent.transform, false);
            point.position = position;
            return point;
        }

        /// <summary>A touch pad whose touch also calls the tutor's help switch (an event trigger
        /// entry in the scene).</summary>
        private static T Pad<T>(Transform controls, string name, UnityEngine.Events.UnityAction onTouch) where T : Component
        {
            var pad = controls.Find(name).GetComponent<T>();
            var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            entry.callback.AddListener(data => onTouch());
            pad.GetComponent<EventTrigger>().triggers.Add(entry);
            return pad;
        }
    }
}
