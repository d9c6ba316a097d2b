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
            parts.FadeWhite = Child<CameraFade>(tutor, "FadeWhite", typeof(CanvasGroup), typeof(Image));
            parts.FadeBlack = Child<CameraFade>(tutor, "FadeBlack", typeof(CanvasGroup), typeof(Image));
            parts.target0 = Child<OffScreenTargetCanvas>(tutor, "target0", typeof(Image));
            parts.target1 = Child<OnScreenTargetCanvas>(tutor, "target1", typeof(Image));
            parts.target2 = Child<OnScreenTargetCanvas>(tutor, "target2", typeof(Image));
            parts.TopHint = Child<Animator>(tutor, "TopHint");
            parts.TopHint.gameObject.SetActive(false);
            parts.TopHintText = BattleScene.Label(parts.TopHint, "Hint", string.Empty).GetComponent<CytaVan.Core.LocalizationTextUI>();
            parts.BannetDecal = Child<SkinnedMeshManager>(tutor, "Bannet");
            Child<CharacterParts>(parts.BannetDecal, "Bones");
            // The device prompt closes on a tap; the pads show their help until touched.
            parts.ShowDevice = Child<Button>(tutor, "ShowDevice").gameObject;
            parts.ShowDevice.GetComponent<Button>().onClick.AddListener(tutor.HideDivice);
            var controls = manager.GetComponent<bl_RoomMenu>().PlayerControls.transform;
            parts.PlayerControlPanel = controls.gameObject;
            parts.PlayerControlJoystick_Left = Pad<UnityStandardAssets.CrossPlatformInput.LeftTouchPad>(controls, "MoveJoystick", () => tutor.MoveHelp(false));
            parts.PlayerControlJoystick_Right = Pad<TouchControlsKit.TCKTouchpad>(controls, "LookTouchpad", () => tutor.RotationHelp(false));

            tutor.Part0_Source = new CutScene_Tutor.part0_Source { MoveTarget_01 = Point(tutor, "MoveTarget_01", new Vector3(0f, 0f, 8f)), CurTopHint = "Look around with the right pad" };
            tutor.Part1_Source = new CutScene_Tutor.part1_Source { CurTopHint = "Walk to the marker" };
            tutor.Part2_Source = new CutScene_Tutor.part2_Source { CurTopHint = "Shoot both targets", target1 = Target("Target1", 14f), target2 = Target("Target2", 18f) };
            tutor.Part3_Source = new CutScene_Tutor.part3_Source();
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

        internal static T Child<T>(Component parent, string name, params System.Type[] with) where T : Component
        {
            var go = new GameObject(name, with);
            go.transform.SetParent(parent.transform, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }
    }
}
