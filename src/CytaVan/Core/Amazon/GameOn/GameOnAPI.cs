/*
 * Wraps a tournament web service as a persistent Unity singleton that issues GET, POST and PUT
 * calls as coroutines and reports each result through success and error callbacks instead of
 * return values. Calls must follow an order: RegisterPlayer obtains a player token and saves it to
 * ObscuredPrefs and PlayFab progress, AuthenticatePlayer trades that token for a session key and
 * id, and every other public call refuses to run until that session exists. The session fields
 * also choose the request headers, so the same request helpers send the game key before login and
 * the session pair after it. JSON bodies and responses go through Newtonsoft.Json into request and
 * response types named after each endpoint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CodeStage.AntiCheat.Storage;

namespace CytaVan.Core.Amazon.GameOn
{
    /// <summary>
    /// Holds the player token and session state shared by all calls; because it is a singleton, one
    /// login session serves every caller in the app.
    /// </summary>
    public class GameOnAPI : DontDestroyMonoSingleton<GameOnAPI>
    {
        /// <summary>
        /// Created in RegisterCommands during OnCreate; nothing else in this class reads it.
        /// </summary>
        GameOnConsole console;

        /// <summary>
        /// Sent as X-Api-Key whenever no session exists, which covers the register and auth calls,
        /// and used as the encryption key for payloads when advancedSecurity is on.
        /// </summary>
        string gamePubKey = "YOUR_GAMEON_PUBLIC_API_KEY";
        /// <summary>
        /// Base URL of the service, scheme included; the player and the tests set the GameOn
        /// stand-in's address.
        /// </summary>
        public static string host = "https://api.amazongameon.com/v1";

        /// <summary>
        /// In-memory copy of the player token; empty means it has not been loaded yet or the player
        /// never registered, and PlayerRegistred and AuthenticatePlayer fill it lazily from
        /// ObscuredPrefs.
        /// </summary>
        string playerToken = string.Empty;
        /// <summary>
        /// ObscuredPrefs key holding the player token across app restarts.
        /// </summary>
        string playerTokenKey = "GameOn::PlayerToken";
        /// <summary>
        /// ObscuredPrefs keys for the key pair saved by RegisterPlayer when advancedSecurity is on.
        /// </summary>
        string clientPrivateKey = "GameOn::PKey";
        string clientPublicKey = "GameOn::PubKey";
        /// <summary>
        /// With this false, registration sends no payload and authentication sends the token in
        /// plain form; only when true are the Crypto and KeyPair paths used.
        /// </summary>
        bool advancedSecurity = false;

        /// <summary>
        /// Set only by a successful AuthenticatePlayer; together with sessionId it makes
        /// IsAuthenticatedPlayer true.
        /// </summary>
        string sessionApiKey = string.Empty;
        public string SessionApiKey { get { return sessionApiKey; } }
        string sessionId = string.Empty;
        public string SessionId { get { return sessionId; } }

        /// <summary>
        /// Read by FillPlayerAttributes; while false, no playerAttributes are added to any query or
        /// body.
        /// </summary>
        bool usePlayerAttributes = false;

        /// <summary>
        /// Sends a GET and resolves it into exactly one of the callbacks: success only for status
        /// 200 with a body starting with '{', error for everything else.
        /// </summary>
        IEnumerator GetRequestE(string url, Action<string> onSuccess, Action<long, string> onError)
        {
            Debug.Log("GameOnAPI: GET " + url);

            // The path is appended directly to host, so it must begin with "/", e.g.
            // "/tournaments" becomes host + "/tournaments".
            var request = UnityWebRequest.Get(host + url);
            request.SetRequestHeader("Content-Type", "application/json");

            // Before authentication the game key is the only credential; after it, the session key
            // and Session-Id replace it on every request.
            if (IsAuthenticatedPlayer())
            {
                request.SetRequestHeader("X-Api-Key", sessionApiKey);
                request.SetRequestHeader("Session-Id", sessionId);
            } else
            {
                request.SetRequestHeader("X-Api-Key", gamePubKey);
            }

            yield return request.SendWebRequest();
            
            // Only transport failures land here, reported with code 0; HTTP error statuses still
            // arrive as responses and are handled by the responseCode branch.
            if (request.isNetworkError)
            {
                Debug.LogWarning("GameOnAPI: " + request.error);
                if (onError != null) onError(0, "[" + url + "] " + request.error);
            } else
            {
                if (request.responseCode == 200)
                {
                    // A 200 whose body is empty or does not start with '{' (for instance a JSON
                    // array) is treated as an error with code 0, so success handlers can assume an
                    // object to deserialize.
                    if (request.downloadHandler.text.Length > 0 && request.downloadHandler.text[0] == '{')
                    {
                        // Waits one frame before handing the body to onSuccess, so the callback
                        // runs on the next frame rather than on the one where the response
                        // arrived.
                        yield return null;
                        Debug.Log("GameOnAPI: Request is successful. " + request.downloadHandler.text);
                        if (onSuccess != null) onSuccess(request.downloadHandler.text);
                    } else
                    {
                        Debug.LogWarning("GameOnAPI: " + request.downloadHandler.text);
                        if (onError != null) onError(0, "[" + url + "] " + request.downloadHandler.text);
                    }
                } else
                {
                    // A 204 is only logged at info level instead of as a warning, but it is still
                    // passed to onError with code 204, so callers must treat that code as an empty
                    // result rather than a failure if they want to.
                    if (request.responseCode == 204)
                        Debug.Log("GameOnAPI (status:" + request.responseCode + "). [" + url + "] " + request.downloadHandler.text);
                    else
                        Debug.LogWarning("GameOnAPI: Request failed (status:" + request.responseCode + "). " + request.downloadHandler.text);
                    if (onError != null) onError(request.responseCode, "[" + url + "] " + request.downloadHandler.text);
                }
            }
        }

        /// <summary>
        /// Starts the coroutine and returns at once; the callbacks are the only way to get the
        /// outcome.
        /// </summary>
        void GetRequest(string url, Action<string> onSuccess, Action<long, string> onError)
        {
            StartCoroutine(GetRequestE(url, onSuccess, onError));
        }

        /// <summary>
        /// Same response rules as GetRequestE: 200 with a '{' body succeeds, any other outcome goes
        /// to onError with the status or 0.
        /// </summary>
        IEnumerator PostRequestE(string url, string bodyJsonString, Action<string> onSuccess, Action<long, string> onError)
        {
            Debug.Log("GameOnAPI: POST " + url);

            UnityWebRequest request = new UnityWebRequest(host + url, "POST");
            // A null or empty body leaves the request without an upload handler, which is how
            // EnterTournament and EnterMatch send a POST with no body.
            if (!string.IsNullOrEmpty(bodyJsonString))
            {
                byte[] bodyRaw = Encoding.UTF8.GetBytes(bodyJsonString);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            }
            // A UnityWebRequest built with a URL and method has no handlers attached, so this
            // buffer is what makes downloadHandler.text readable below.
            request.downloadHandler = new DownloadHandlerBuffer();
            
            request.SetRequestHeader("Content-Type", "application/json");

            if (IsAuthenticatedPlayer())
            {
                request.SetRequestHeader("X-Api-Key", sessionApiKey);
                request.SetRequestHeader("Session-Id", sessionId);
            }
            else
            {
                request.SetRequestHeader("X-Api-Key", gamePubKey);
            }

            yield return request.SendWebRequest();

            if (request.isNetworkError)
            {
                Debug.LogWarning("GameOnAPI: " + request.error);
                if (onError != null) onError(0, "[" + url + "] " + request.error);
            }
            else
            {
                if (request.responseCode == 200)
                {
                    if (request.downloadHandler.text.Length > 0 && request.downloadHandler.text[0] == '{')
                    {
                        yield return null;
                        // Unlike GET and PUT, the success log here shows only the URL and not the
                        // response body.
                        Debug.Log("GameOnAPI: Request is successful. [" + url + "]");
                        if (onSuccess != null) onSuccess(request.downloadHandler.text);
                    }
                    else
                    {
                        Debug.LogWarning("GameOnAPI: " + request.downloadHandler.text);
                        if (onError != null) onError(0, "[" + url + "] " + request.downloadHandler.text);
                    }
                }
                else
                {
                    Debug.LogWarning("GameOnAPI: Request failed (status:" + request.responseCode + "). " + request.downloadHandler.text);
                    if (onError != null) onError(request.responseCode, "[" + url + "] " + request.downloadHandler.text);
                }
            }
        }

        void PostRequest(string url, string bodyJsonString, Action<string> onSuccess, Action<long, string> onError)
        {
            StartCoroutine(PostRequestE(url, bodyJsonString, onSuccess, onError));
        }

        IEnumerator PutRequestE(string url, string bodyJsonString, Action<string> onSuccess, Action<long, string> onError)
        {
            Debug.Log("GameOnAPI: PUT " + url);

            UnityWebRequest request = new UnityWebRequest(host + url, "PUT");
            // The body is always encoded, so bodyJsonString must be non-null:
            // Encoding.UTF8.GetBytes throws on a null string.
            byte[] bodyRaw = Encoding.UTF8.GetBytes(bodyJsonString);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            if (IsAuthenticatedPlayer())
            {
                request.SetRequestHeader("X-Api-Key", sessionApiKey);
                request.SetRequestHeader("Session-Id", sessionId);
            }
            else
            {
                request.SetRequestHeader("X-Api-Key", gamePubKey);
            }

            yield return request.SendWebRequest();

            if (request.isNetworkError)
            {
                Debug.LogWarning("GameOnAPI: " + request.error);
                if (onError != null) onError(0, "[" + url + "] " + request.error);
            }
            else
            {
                if (request.responseCode == 200)
                {
                    if (request.downloadHandler.text.Length > 0 && request.downloadHandler.text[0] == '{')
                    {
                        yield return null;
                        Debug.Log("GameOnAPI: Request is successful. " + request.downloadHandler.text);
                        if (onSuccess != null) onSuccess(request.downloadHandler.text);
                    }
                    else
                    {
                        Debug.LogWarning("GameOnAPI: " + request.downloadHandler.text);
                        if (onError != null) onError(0, "[" + url + "] " + request.downloadHandler.text);
                    }
                }
                else
                {
                    Debug.LogWarning("GameOnAPI: Request failed (status:" + request.responseCode + "). " + request.downloadHandler.text);
                    if (onError != null) onError(request.responseCode, "[" + url + "] " + request.downloadHandler.text);
                }
            }
        }

        /// <summary>
        /// Starts the PUT coroutine; SubmitScore is the only caller.
        /// </summary>
        void PutRequest(string url, string bodyJsonString, Action<string> onSuccess, Action<long, string> onError)
        {
            StartCoroutine(PutRequestE(url, bodyJsonString, onSuccess, onError));
        }

        /// <summary>
        /// Runs when the singleton is created, before any API call is made.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            RegisterCommands();
        }

        public void RegisterCommands()
        {
            console = new GameOnConsole();
        }

        /// <summary>
        /// Both values must be non-empty; they are only set together, from one auth response.
        /// </summary>
        public bool IsAuthenticatedPlayer()
        {
            return !string.IsNullOrEmpty(sessionApiKey) && !string.IsNullOrEmpty(sessionId);
        }

        /// <summary>
        /// Exchanges the stored player token for a session; on success later calls switch to
        /// session headers. If no token is in memory or in ObscuredPrefs it fails with code 0
        /// without sending anything; unlike PlayerRegistred it does not check the PlayFab progress
        /// copy.
        /// </summary>
        public void AuthenticatePlayer(AuthenticatePlayerRequest request, Action onSuccess, Action<GameOnAPIError> onError)
        {
            if (string.IsNullOrEmpty(playerToken))
            {
                playerToken = ObscuredPrefs.GetString(playerTokenKey, string.Empty);
                if (string.IsNullOrEmpty(playerToken))
                {
                    if (onError != null) onError(new GameOnAPIError(0, "AuthenticatePlayer() playerToken is empty! Firstly, you need to register a player."));
                    return;
                }
            }

            // Exactly one of encryptedPayload or playerToken is set, and the null-ignoring
            // serializer below leaves the unset one out of the JSON.
            if (advancedSecurity)
                request.encryptedPayload = Crypto.Encrypt(gamePubKey, playerToken);
            else
                request.playerToken = playerToken;

            // These two values are written over whatever the caller put in the request.
            request.appBuildType = "release";
            request.deviceOSType = "android";

            var jsonSettings = new JsonSerializerSettings();
            // Fields left null are omitted from the body rather than sent as null.
            jsonSettings.NullValueHandling = NullValueHandling.Ignore;
            PostRequest("/players/auth", JsonConvert.SerializeObject(request, jsonSettings), (string text) =>
            {
                var response = JsonConvert.DeserializeObject<AuthenticatePlayerResponse>(text);
                // Storing both values here flips IsAuthenticatedPlayer to true for every later
                // request.
                sessionApiKey = response.sessionApiKey;
                sessionId = response.sessionId;
                if (onSuccess != null) onSuccess();
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// Reports whether a player token can be found, loading it on demand: first the in-memory
        /// field, then ObscuredPrefs, then the tournamentToken in the PlayFab progress data. A
        /// token found in PlayFab is written back to ObscuredPrefs so later reads skip that step.
        /// </summary>
        public bool PlayerRegistred
        {
            get
            {
                if (string.IsNullOrEmpty(playerToken))
                {
                    playerToken = ObscuredPrefs.GetString(playerTokenKey, string.Empty);
                }

                if (string.IsNullOrEmpty(playerToken))
                {
                    // PlayerSettings may be null before PlayFab data has loaded; in that case only
                    // the local sources count.
                    var data = PlayFabManager.Instance.PlayerSettings;
                    if (data != null)
                    {
                        if (!string.IsNullOrEmpty(data.Progress.tournamentToken))
                        {
                            ObscuredPrefs.SetString(playerTokenKey, data.Progress.tournamentToken);
                            playerToken = data.Progress.tournamentToken;
                        }
                    }
                }

                return !string.IsNullOrEmpty(playerToken);
            }
        }

        public string PlayerToken { get { return playerToken; } }

        /// <summary>
        /// Asks the service for a new player token and persists it locally and to PlayFab. Fails
        /// with code 0 and sends nothing if any token is already found by PlayerRegistred, so this
        /// only ever runs once per player.
        /// </summary>
        public void RegisterPlayer(Action<string> onSuccess, Action<GameOnAPIError> onError)
        {
            if (PlayerRegistred)
            {
                if (onError != null) onError(new GameOnAPIError(0, "RegisterPlayer() The player has already registered! playerToken = " + playerToken));
                return;
            }

            var request = new RegisterPlayerRequest();
            string prKey = string.Empty;
            // The generated private key is saved to prefs and kept in prKey so the response
            // handler can decrypt the token.
            if (advancedSecurity)
            {
                var keyPair = KeyPair.Generate(1024);
                ObscuredPrefs.SetString(clientPrivateKey, keyPair.privateKey);
                ObscuredPrefs.SetString(clientPublicKey, keyPair.publicKey);
                // Captured by the response lambda below; it stays empty when advancedSecurity is
                // off.
                prKey = keyPair.privateKey;
                request.encryptedPayload = Crypto.Encrypt(gamePubKey, keyPair.publicKey);
            }

            var jsonSettings = new JsonSerializerSettings();
            jsonSettings.NullValueHandling = NullValueHandling.Ignore;
            // With advancedSecurity off every field is null, so the null-ignoring settings send an
            // empty JSON object.
            PostRequest("/players/register", JsonConvert.SerializeObject(request, jsonSettings), (string text) =>
            {
                var response = JsonConvert.DeserializeObject<RegisterPlayerResponse>(text);
                if (advancedSecurity)
                {
                    // In the encrypted path the token arrives only as encryptedPlayerToken;
                    // copying the decrypted value into response.playerToken keeps the response
                    // object consistent.
                    playerToken = Crypto.Decrypt(prKey, response.encryptedPlayerToken);
                    response.playerToken = playerToken;
                } else
                {
                    playerToken = response.playerToken;
                }
                
                // Saving before the PlayFab update means the token survives locally even if
                // PlayerSettings is not available yet.
                ObscuredPrefs.SetString(playerTokenKey, playerToken);

                // When PlayFab data is loaded, the token is stored in Progress.tournamentToken and
                // the whole Progress object is uploaded as the "Progress" user data key, which is
                // what PlayerRegistred reads back on another install.
                var data = PlayFabManager.Instance.PlayerSettings;
                if (data != null)
                {
                    data.Progress.tournamentToken = playerToken;
                    PlayFabManager.Instance.SetUserData("Progress", JsonConvert.SerializeObject(data.Progress), false);
                }

                if (onSuccess != null) onSuccess(playerToken);
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// Turns a dictionary into a query string appended to a path: {"a":"1","b":"2"} becomes
        /// "?a=1&amp;b=2&amp;", and the Substring drops the trailing "&amp;" to give
        /// "?a=1&amp;b=2". A null or empty dictionary returns an empty string, so the path is used
        /// unchanged. Keys and values are inserted exactly as given.
        /// </summary>
        string GetAttributeListString(Dictionary<string, string> attributes)
        {
            string attributesString = string.Empty;
            if (attributes != null && attributes.Count > 0)
            {
                attributesString = "?";
                foreach (var kvp in attributes)
                {
                    attributesString += kvp.Key + "=" + kvp.Value + "&";
                }
                attributesString = attributesString.Substring(0, attributesString.Length - 1);
            }
            return attributesString;
        }

        /// <summary>
        /// Lists tournaments after checking for a session; optional attributes become the query
        /// string.
        /// </summary>
        public void GetTournaments(Action<GetDeveloperTournamentListResponse> onSuccess, Action<GameOnAPIError> onError, Dictionary<string, string> attributes = null)
        {
            if (!IsAuthenticatedPlayer())
            {
                if (onError != null) onError(new GameOnAPIError(0, "GetTournaments() Must be logged in to call this method."));
                return;
            }

            Dictionary<string, string> playerAttribs = null;
            // When player attributes are enabled they are added as one query value holding their
            // JSON, so the caller's attributes dictionary gains a "playerAttributes" key.
            if (!FillPlayerAttributes(ref playerAttribs))
                return;
            if (playerAttribs != null)
                attributes.Add("playerAttributes", JsonConvert.SerializeObject(playerAttribs));

            string attributesString = GetAttributeListString(attributes);
            GetRequest("/tournaments" + attributesString, (string text) =>
            {
                if (onSuccess != null) onSuccess(JsonConvert.DeserializeObject<GetDeveloperTournamentListResponse>(text));
            },(long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// Validates the id and the session, then GETs "/tournaments/" + tid with the attribute
        /// query; a null attributes dictionary is replaced by a new one so player attributes can be
        /// added.
        /// </summary>
        public void GetTournamentDetails(string tid, Action<GetDeveloperTournamentDetailsResponse> onSuccess, Action<GameOnAPIError> onError, Dictionary<string, string> attributes = null)
        {
            if (string.IsNullOrEmpty(tid))
            {
                if (onError != null) onError(new GameOnAPIError(0, "GetTournamentDetails() The tournament id cannot be empty."));
                return;
            }

            if (!IsAuthenticatedPlayer())
            {
                if (onError != null) onError(new GameOnAPIError(0, "GetTournamentDetails() Must be logged in to call this method."));
                return;
            }

            Dictionary<string, string> playerAttribs = null;
            if (!FillPlayerAttributes(ref playerAttribs))
                return;

            if (attributes == null) 
                attributes = new Dictionary<string, string>();

            if (playerAttribs != null)
                attributes.Add("playerAttributes", JsonConvert.SerializeObject(playerAttribs));

            string attributesString = GetAttributeListString(attributes);
            GetRequest("/tournaments/" + tid + attributesString, (string text) =>
            {
                if (onSuccess != null) onSuccess(JsonConvert.DeserializeObject<GetDeveloperTournamentDetailsResponse>(text));
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// Fetches one prize by id; no query attributes are sent for prizes.
        /// </summary>
        public void GetPrizeDetails(string pid, Action<GetPrizeDetailsResponse> onSuccess, Action<GameOnAPIError> onError)
        {
            if (string.IsNullOrEmpty(pid))
            {
                if (onError != null) onError(new GameOnAPIError(0, "GetPrizeDetails() The prize id cannot be empty."));
                return;
            }

            if (!IsAuthenticatedPlayer())
            {
                if (onError != null) onError(new GameOnAPIError(0, "GetPrizeDetails() Must be logged in to call this method."));
                return;
            }

            GetRequest("/prizes/" + pid, (string text) =>
            {
                if (onSuccess != null) onSuccess(JsonConvert.DeserializeObject<GetPrizeDetailsResponse>(text));
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// Supplies player attributes for queries and request bodies: with usePlayerAttributes off
        /// it leaves attribs untouched (null for every caller here), otherwise it sets a new empty
        /// dictionary. Both paths return true.
        /// </summary>
        bool FillPlayerAttributes(ref Dictionary<string, string> attribs)
        {
            if (!usePlayerAttributes)
                return true;

            attribs = new Dictionary<string, string>();

            return true;
        }

        /// <summary>
        /// Enters the player into a tournament by POSTing to "/tournaments/" + tid + "/enter", with
        /// player attributes in the body when enabled.
        /// </summary>
        public void EnterTournament(string tid, Action<EnterTournamentResponse> onSuccess, Action<GameOnAPIError> onError)
        {
            if (string.IsNullOrEmpty(tid))
            {
                if (onError != null) onError(new GameOnAPIError(0, "EnterTournament() The tournament id cannot be empty."));
                return;
            }

            if (!IsAuthenticatedPlayer())
            {
                if (onError != null) onError(new GameOnAPIError(0, "EnterTournament() Must be logged in to call this method."));
                return;
            }

            var request = new EnterTournamentRequest();
            // Writes straight into the request's playerAttributes field through ref, so the body
            // carries whatever FillPlayerAttributes set.
            if (!FillPlayerAttributes(ref request.playerAttributes))
            {
                if (onError != null) onError(new GameOnAPIError(0, "EnterMatch() FillPlayerAttributes returns false."));
                return;
            }

            var jsonSettings = new JsonSerializerSettings();
            jsonSettings.NullValueHandling = NullValueHandling.Ignore;
            string bodyString = JsonConvert.SerializeObject(request, jsonSettings);
            // When every field is null the serializer yields "{}"; turning that into null makes
            // PostRequestE send the POST with no body at all.
            if (bodyString == "{}")
                bodyString = null;

            PostRequest("/tournaments/" + tid + "/enter", bodyString, (string text) =>
            {
                if (onSuccess != null) onSuccess(JsonConvert.DeserializeObject<EnterTournamentResponse>(text));
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// Lists matches for the current session, with the same attribute handling as
        /// GetTournaments.
        /// </summary>
        public void GetMatches(Action<GetMatchListResponse> onSuccess, Action<GameOnAPIError> onError, Dictionary<string, string> attributes = null)
        {
            if (!IsAuthenticatedPlayer())
            {
                if (onError != null) onError(new GameOnAPIError(0, "GetMatches() Must be logged in to call this method."));
                return;
            }

            Dictionary<string, string> playerAttribs = null;
            if (!FillPlayerAttributes(ref playerAttribs))
                return;
            if (playerAttribs != null)
                attributes.Add("playerAttributes", JsonConvert.SerializeObject(playerAttribs));

            string attributesString = GetAttributeListString(attributes);
            GetRequest("/matches" + attributesString, (string text) =>
            {
                if (onSuccess != null) onSuccess(JsonConvert.DeserializeObject<GetMatchListResponse>(text));
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// GETs "/matches/" + mid with the attribute query after checking the id and the session.
        /// </summary>
        public void GetMatchDetails(string mid, Action<GetMatchDetailsResponse> onSuccess, Action<GameOnAPIError> onError, Dictionary<string, string> attributes = null)
        {
            if (string.IsNullOrEmpty(mid))
            {
                if (onError != null) onError(new GameOnAPIError(0, "GetMatchDetails() The match id cannot be empty."));
                return;
            }

            if (!IsAuthenticatedPlayer())
            {
                if (onError != null) onError(new GameOnAPIError(0, "GetMatchDetails() Must be logged in to call this method."));
                return;
            }

            Dictionary<string, string> playerAttribs = null;
            if (!FillPlayerAttributes(ref playerAttribs))
                return;
            if (playerAttribs != null)
                attributes.Add("playerAttributes", JsonConvert.SerializeObject(playerAttribs));

            string attributesString = GetAttributeListString(attributes);
            GetRequest("/matches/" + mid + attributesString, (string text) =>
            {
                if (onSuccess != null) onSuccess(JsonConvert.DeserializeObject<GetMatchDetailsResponse>(text));
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// Enters a match; body construction and the empty-body rule are the same as in
        /// EnterTournament, but the path is "/matches/" + mid + "/enter".
        /// </summary>
        public void EnterMatch(string mid, Action<EnterMatchResponse> onSuccess, Action<GameOnAPIError> onError)
        {
            if (string.IsNullOrEmpty(mid))
            {
                if (onError != null) onError(new GameOnAPIError(0, "EnterMatch() The match id cannot be empty."));
                return;
            }

            if (!IsAuthenticatedPlayer())
            {
                if (onError != null) onError(new GameOnAPIError(0, "EnterMatch() Must be logged in to call this method."));
                return;
            }

            var request = new EnterMatchRequest();
            if (!FillPlayerAttributes(ref request.playerAttributes))
            {
                if (onError != null) onError(new GameOnAPIError(0, "EnterMatch() FillPlayerAttributes returns false."));
                return;
            }

            var jsonSettings = new JsonSerializerSettings();
            jsonSettings.NullValueHandling = NullValueHandling.Ignore;
            string bodyString = JsonConvert.SerializeObject(request, jsonSettings);
            if (bodyString == "{}")
                bodyString = null;

            PostRequest("/matches/" + mid + "/enter", bodyString, (string text) =>
            {
                if (onSuccess != null) onSuccess(JsonConvert.DeserializeObject<EnterMatchResponse>(text));
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// Submits a score with PUT to "/matches/" + mid + "/score"; both callbacks are optional,
        /// so a caller can send a score without waiting for the result.
        /// </summary>
        public void SubmitScore(string mid, long score, Action<SubmitScoreResponse> onSuccess = null, Action<GameOnAPIError> onError = null)
        {
            if (string.IsNullOrEmpty(mid))
            {
                if (onError != null) onError(new GameOnAPIError(0, "SubmitScore() The match id cannot be empty."));
                return;
            }

            if (!IsAuthenticatedPlayer())
            {
                if (onError != null) onError(new GameOnAPIError(0, "SubmitScore() Must be logged in to call this method."));
                return;
            }

            var request = new SubmitScoreRequest();
            request.score = score;
            // Serialized with default settings, so any null fields of the request are written as
            // null instead of being left out.
            PutRequest("/matches/" + mid + "/score", JsonConvert.SerializeObject(request), (string text) =>
            {
                if (onSuccess != null) onSuccess(JsonConvert.DeserializeObject<SubmitScoreResponse>(text));
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// POSTs the number of attempts to add for a match, serialized as the request's addAttempts
        /// field.
        /// </summary>
        public void AddAttempts(string mid, int attempts, Action<AddAttemptsResponse> onSuccess, Action<GameOnAPIError> onError)
        {
            if (string.IsNullOrEmpty(mid))
            {
                if (onError != null) onError(new GameOnAPIError(0, "AddAttempts() The match id cannot be empty."));
                return;
            }

            if (!IsAuthenticatedPlayer())
            {
                if (onError != null) onError(new GameOnAPIError(0, "AddAttempts() Must be logged in to call this method."));
                return;
            }

            var request = new AddAttemptsRequest();
            request.addAttempts = attempts;
            PostRequest("/matches/" + mid + "/attempts", JsonConvert.SerializeObject(request), (string text) =>
            {
                if (onSuccess != null) onSuccess(JsonConvert.DeserializeObject<AddAttemptsResponse>(text));
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// Fetches a match leaderboard and makes sure the current player's entry is filled in
        /// before reporting success. A non-empty next is used as the path instead of building one
        /// from mid, which is how later pages are fetched.
        /// </summary>
        public void GetLeaderboard(string mid, Action<GetMatchLeaderboardResponse> onSuccess, Action<GameOnAPIError> onError, Dictionary<string, string> attributes = null, string next = null)
        {
            // mid may be empty only when a next path is given, since the first URL then does not
            // need it.
            if (string.IsNullOrEmpty(next) && string.IsNullOrEmpty(mid))
            {
                if (onError != null) onError(new GameOnAPIError(0, "GetLeaderboard() The match id cannot be empty."));
                return;
            }

            if (!IsAuthenticatedPlayer())
            {
                if (onError != null) onError(new GameOnAPIError(0, "GetLeaderboard() Must be logged in to call this method."));
                return;
            }
            
            // next is appended to host like any other path, so it must be a host-relative path
            // starting with "/".
            var url = next;
            if (string.IsNullOrEmpty(url))
            {
                string attributesString = GetAttributeListString(attributes);
                url = "/matches/" + mid + "/leaderboard" + attributesString;
            }

            GetRequest(url, (string text) =>
            {
                var leaderboard = JsonConvert.DeserializeObject<GetMatchLeaderboardResponse>(text);
                // The current player is looked for in order: the response's currentPlayer, then
                // the leaderboard entry flagged isCurrentPlayer, then the flagged neighbor.
                if (leaderboard.currentPlayer == null && leaderboard.leaderboard != null)
                {
                    leaderboard.currentPlayer = leaderboard.leaderboard.Find(x => x.isCurrentPlayer == true);
                }
                if (leaderboard.currentPlayer == null && leaderboard.neighbors != null)
                {
                    leaderboard.currentPlayer = leaderboard.neighbors.Find(x => x.isCurrentPlayer == true);
                }
                // Still missing means the player is not on this page; a second request with
                // currentPlayerNeighbors=1 asks the service for the player's own position and
                // neighbours.
                if (leaderboard.currentPlayer == null)
                {
                    if (attributes == null)
                        attributes = new Dictionary<string, string>();
                    // An existing currentPlayerNeighbors value from the caller is kept; otherwise
                    // the key is added to the caller's dictionary, which also changes it for the
                    // caller.
                    if (!attributes.ContainsKey("currentPlayerNeighbors"))
                        attributes.Add("currentPlayerNeighbors", "1");

                    string attributesString = GetAttributeListString(attributes);
                    // This second URL is always rebuilt from mid and the attributes, never from
                    // next.
                    url = "/matches/" + mid + "/leaderboard" + attributesString;

                    GetRequest(url, (string neighborsText) =>
                    {
                        var retLeaderboard = JsonConvert.DeserializeObject<GetMatchLeaderboardResponse>(neighborsText);
                        // Only neighbors and currentPlayer are taken from the second response; the
                        // first page's leaderboard entries stay as they were. onSuccess then gets
                        // the merged first response, or onError gets the second request's failure.
                        leaderboard.neighbors = retLeaderboard.neighbors;
                        leaderboard.currentPlayer = retLeaderboard.currentPlayer;
                        if (onSuccess != null) onSuccess(leaderboard);
                    }, (long code, string errorText) =>
                    {
                        if (onError != null) onError(new GameOnAPIError(code, errorText));
                    });
                }
                else
                {
                    if (onSuccess != null) onSuccess(leaderboard);
                }
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// Sends the caller's claim request as-is to "/prizes/claim" once a session exists; no
        /// other validation is done here.
        /// </summary>
        public void ClaimPrizes(ClaimPrizeListRequest request, Action<ClaimPrizeListResponse> onSuccess, Action<GameOnAPIError> onError)
        {
            if (!IsAuthenticatedPlayer())
            {
                if (onError != null) onError(new GameOnAPIError(0, "ClaimPrizes() Must be logged in to call this method."));
                return;
            }

            PostRequest("/prizes/claim", JsonConvert.SerializeObject(request), (string text) =>
            {
                if (onSuccess != null) onSuccess(JsonConvert.DeserializeObject<ClaimPrizeListResponse>(text));
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }

        /// <summary>
        /// Same as ClaimPrizes but POSTs to "/prizes/fulfill" and returns the fulfil response type.
        /// </summary>
        public void FulfillPrizes(FulfillPrizeListRequest request, Action<FulfillPrizeListResponse> onSuccess, Action<GameOnAPIError> onError)
        {
            if (!IsAuthenticatedPlayer())
            {
                if (onError != null) onError(new GameOnAPIError(0, "FulfillPrizes() Must be logged in to call this method."));
                return;
            }

            PostRequest("/prizes/fulfill", JsonConvert.SerializeObject(request), (string text) =>
            {
                if (onSuccess != null) onSuccess(JsonConvert.DeserializeObject<FulfillPrizeListResponse>(text));
            }, (long code, string text) =>
            {
                if (onError != null) onError(new GameOnAPIError(code, text));
            });
        }
    }
}
