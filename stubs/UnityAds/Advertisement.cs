// Stand-in for Unity Ads (UnityEngine.Advertisements), an ad service: it is supported, it is
// initialised and its placements ready one frame after Initialize, and a shown ad reports
// Finished through the show options' callback on a later frame. A test may say the service has
// no ad to show (StandInNoFill): the placements are then not ready.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public enum PlacementState { Ready, NotAvailable, Waiting }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        private static bool _initialized;

        static Advertisement() { Engine.ResetHook += () => { _initialized = false; StandInNoFill = false; }; }

        /// <summary>For tests: the service has no ad to show until this is cleared.</summary>
        public static bool StandInNoFill;

        public static bool isSupported { get { return true; } }
        public static bool isInitialized { get { return _initialized; } }

        public static void Initialize(string gameId) { Engine.Post(() => _initialized = true); }

        public static bool IsReady(string placementId) { return _initialized && !StandInNoFill; }

        public static PlacementState GetPlacementState(string placementId) { return !_initialized ? PlacementState.Waiting : StandInNoFill ? PlacementState.NotAvailable : PlacementState.Ready; }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            var result = _initialized ? ShowResult.Finished : ShowResult.Failed;
            if (showOptions != null && showOptions.resultCallback != null) Engine.Post(() => showOptions.resultCallback(result));
        }
    }
}
