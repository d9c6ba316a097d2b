/*
 * Keeps a cached flag saying whether the internet is reachable, refreshed by a coroutine loop that
 * polls in real time. _Update checks every frame and, once _checkInterval seconds pass or a forced
 * check is requested, starts one web fetch unless a probe is still running. The probe sets the
 * flag, raises the appear or lost event and, on failure, moves to the next URL. CheckInternet only
 * reports the cached flag and asks the loop for a quicker recheck. A debug console command
 * switches logging of the results on and off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common;
using PribeZa.Debuger;

namespace EvmeTra.Utils
{
    /// <summary>
    /// Use for wait for internet. Please check IsInternetAvailable before use any network requests
    /// </summary>
    public class CheckInternetService : DontDestroyMonoSingleton<CheckInternetService>
    {
        /// <summary>
        /// Both events fire after every finished probe, not only when the state changes: each
        /// success raises the appear event and each error or timeout raises the lost event.
        /// </summary>
        public Action onInternetConnectionAppear;
        public Action onInternetConnectionLost;

        /// <summary>
        /// Written only by the probes and by CheckInternet when the device reports no reachability.
        /// </summary>
        [SerializeField]
        bool _isInternetAvailable = false;
        public bool IsInternetAvailable
        {
            get
            {
                return _isInternetAvailable;
            }
        }

        /// <summary>
        /// Seconds between routine probes. It is measured with realtimeSinceStartup, so time scale
        /// does not affect it.
        /// </summary>
        [SerializeField]
        float _checkInterval = 2f;

        private bool showconnectionStatus = false;
        private bool _pingInWork = false;
        private bool _forceCheck = false;
        /// <summary>
        /// Probe timeout in seconds. CheckInternet sets it to 5, or to 2 for a forced check, and
        /// the value stays until its next call.
        /// </summary>
        private float timeout = 5f;
        private int urlIndex = 0;

        /// <summary>
        /// The sites fetched and the address pinged to probe the connection; a run on a test
        /// machine points them at that machine.
        /// </summary>
        public static string[] networksUrl = new string[]{
            "http://ya.ru",
            "http://www.bing.com/",
            "http://yahoo.com",
            "http://google.com" // Allways last 
        };
        public static string pingAddress = "8.8.8.8";

        protected override void OnCreate()
        {
            base.OnCreate();
            // Registered here and removed in OnReleaseResource, so the command exists only while
            // the service does.
            PribeZa.Debuger.Console.RegisterCommand("showInternetStatus", CMDShowInternetStatus, "Show Internet Status");
        }

        void Start()
        {
            // The integer Range excludes its upper bound, so with four URLs the first probe uses
            // index 0, 1 or 2 and never the last entry.
            urlIndex = UnityEngine.Random.Range(0, networksUrl.Length - 1);
            CytaVanSdkBinding.Instance.AMStartNetworkStateNotification();
            StartCoroutine(_Update());
            // Makes the loop probe on its first pass instead of waiting a full interval.
            _forceCheck = true;
        }

        protected override void OnReleaseResource()
        {
            base.OnReleaseResource();
            PribeZa.Debuger.Console.UnRegisterCommand("showInternetStatus");
        }

        /// <summary>
        /// For check internet is Async method
        /// </summary>
        /// <param name="OnSuccess">Res.</param>
        /// <param name="OnFail">Res.</param>
        /// <param name="isForceCheck">Is thr check mandatory. Set only for manual check from user</param>
        public void CheckInternet(Action OnSuccess, Action OnFail, bool isForceCheck = false)
        {
            // The callbacks below get the cached result at once. The new check runs later on
            // _Update, so the answer can lag behind the real state.
            _forceCheck = isForceCheck;
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                _isInternetAvailable = false;
                _forceCheck = true;
            }
            //Speed up checks if check is forced
            timeout = 5f;
            // Example: a forced call sets a 2 second limit, so an unreachable host is reported
            // lost after about 2 seconds instead of 5.
            if(_forceCheck)
            {
                timeout = 2f;
            }
            //Handle callbacks 
            if(_isInternetAvailable)
            {
                if(OnSuccess != null)
                {
                    OnSuccess();
                }
            }
            else
            {
                if(OnFail != null)
                {
                    OnFail();
                }
            }
        }

        IEnumerator _Update()
        {
            float startTime = Time.realtimeSinceStartup;
            float deltaTime = 0f;

            while (true)
            {
                deltaTime = Time.realtimeSinceStartup - startTime;
                // A forced request that arrives while a probe is running stays set, so a new probe
                // starts as soon as the current one clears _pingInWork.
                if (deltaTime > _checkInterval || _forceCheck)
                {
                    if (!_pingInWork)
                    {
                        // The timer restarts when a probe starts, not when it ends. With a 2
                        // second interval and a 1.5 second probe, the next probe starts 0.5
                        // seconds after it.
                        startTime = Time.realtimeSinceStartup;
                        _forceCheck = false;
                        StartCoroutine(CheckAndroidConnection());
                    }
                }
                yield return null;
            }
        }

        IEnumerator CheckAndroidConnection()
        {
            float startTime = Time.realtimeSinceStartup;

            _pingInWork = true;

            // The array is public and static, so the index is clamped in case it was replaced with
            // a shorter one.
            urlIndex = Mathf.Clamp(urlIndex, 0, networksUrl.Length - 1);
            string testUrl = networksUrl[urlIndex];
            WWW www = new WWW(testUrl);

            while (true)
            {
                // Success needs the request to finish without an error.
                if (www.isDone && www.error == null)
                {
                    _isInternetAvailable = true;
                    _pingInWork = false;
                    OnInternetConnectionAppear();
                    yield break;
                }

                // On timeout or error, the next probe uses the next URL and wraps around: with
                // four URLs, index 3 goes back to 0.
                if (Time.realtimeSinceStartup - startTime > timeout || www.error != null)
                {
                    _isInternetAvailable = false;
                    _pingInWork = false;
                    OnInternetConnectionLost();
                    urlIndex++;
                    urlIndex = urlIndex % networksUrl.Length;
                    yield break;
                }
                
                yield return new WaitForEndOfFrame();
            }
        }

        IEnumerator CheckiOSConnection()
        {
            float startTime = Time.realtimeSinceStartup;
            // Any finished ping counts as success; its round-trip time is not checked.
            Ping ping = new Ping(pingAddress);

            _pingInWork = true;

            while (true)
            {
                if (ping.isDone)
                {
                    _isInternetAvailable = true;
                    _pingInWork = false;
                    OnInternetConnectionAppear();
                    yield break;
                }

                if (Time.realtimeSinceStartup - startTime > timeout)
                {
                    _isInternetAvailable = false;
                    _pingInWork = false;
                    OnInternetConnectionLost();
                    yield break;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        private void OnInternetConnectionAppear()
        {
            if (showconnectionStatus) { Debug.LogWarning("CheckInternetService::OnInternetConnectionAppear Internet connection appear"); }
            if (onInternetConnectionAppear != null)
            {
                onInternetConnectionAppear();
            }
        }

        private void OnInternetConnectionLost()
        {
            if (showconnectionStatus) { Debug.LogWarning("CheckInternetService::OnInternetConnectionAppear Internet connection was lost"); }
            if (onInternetConnectionLost != null)
            {
                onInternetConnectionLost();
            }
        }

        #region Cheats

        private object CMDShowInternetStatus(string[] args)
        {
            // A single-element argument array, or none at all, returns the usage text. Otherwise
            // the second element must be "1" or "0".
            if(args == null || args.Length == 1)
            {
                return "For enable output status of Connection enter: \"showInternetStatus 1\" \n" +
                    "For disable output status of Connection enter: \"showInternetStatus 0\" ";
            }
            string cmd = args[1];
            if (cmd == "1")
            {
                showconnectionStatus = true;
                return "showconnectionStatus set to true";
            }
            else if (cmd == "0")
            {
                showconnectionStatus = false;
                return "showconnectionStatus set to false";
            }
            return "ERROR!!!\nUsage: For enable output status of Connection enter: \"showInternetStatus 1\" \n" +
                "For disable output status of Connection enter: \"showInternetStatus 0\" ";
        }

        #endregion
    }
}
