/*
 * Keeps one player's saved state and manages the single local profile. The static saveMethod
 * chooses between encrypted JSON in PlayerPrefs, keyed by player id, and server messages. Every
 * load or reset path builds or deserializes a profile, makes it local when its id equals the
 * device's LocalID, then calls Init. Init wakes the inventory, relays inventory changes to
 * OnProfileUpdateObservers, fires OnProfileInitObservers and fills in default unlocks, vehicle and
 * avatar. Server paths finish inside reply callbacks, so their results arrive through the callback
 * rather than on return.
 */
using Finger.Items;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;

using UnityEngine;

namespace Finger.Profile
{
    [Serializable]
    public class PlayerProfile
    {
        public enum SaveMethod
        {
            Local,
            Server
        }

        public string SelectedVehicleId;


        private const string LOCAL_KEY = "localPlayerId";
        private const string FORMAT = "N";
        private const string KEY = "YOUR_ENCRYPTION_KEY";

        public delegate void OnProfileUpdate();

        public event OnProfileUpdate OnProfileUpdateObservers;

        public delegate void ProfileDelegate(PlayerProfile profile);


        /// <summary>
        /// Also serves as the PlayerPrefs key that the encrypted profile is stored under.
        /// </summary>
        [JsonProperty("PlayerId")]
        public string PlayerId { get; set; } = "New Player";

        [JsonProperty("name")]
        public string Name { get; set; } = "New Player";

        [JsonProperty("lastQuestCollect")]
        public DateTime LastQuestCollect { get; set; }

        /// <summary>
        /// A new profile starts at 6, and both Reset overloads set it back to 6.
        /// </summary>
        [JsonProperty("availableQuests")]
        public int availableQuests { get; set; } = 6;

        [JsonProperty("musicMuted")]
        public bool musicMuted { get; set; }

        [JsonProperty("sfxMuted")]
        public bool sfxMuted { get; set; }

        [JsonProperty("currentAvatarId")]
        public string currentAvatarId { get; set; }

        /// <summary>
        /// Deserialization still fills this through the private setter, because the property
        /// carries JsonProperty.
        /// </summary>
        [JsonProperty("inventory")]
        public Inventory Inventory { get; private set; } = new Inventory();

        public int matchesStarted { get; set; }
        public int matchesCompleted { get; set; }
        public int matchesWon { get; set; }
        public int matchesLeft { get; set; }

        /// <summary>
        /// Left out of saves; resolves to the VehicleStatus entry whose id is SelectedVehicleId, or
        /// null when none is held.
        /// </summary>
        [JsonIgnore]
        public VehicleStatus SelectedVehicle {

            get
            {
                return Inventory.GetItem<VehicleStatus>(SelectedVehicleId);
            }
        }

        /// <summary>
        /// Every shown caller runs SetLocalPlayer first, so init observers can already read local
        /// when the ids match. OnProfileInitObservers fires before default unlocks are granted, so
        /// on a first run listeners see the inventory without them. A default unlock is added only
        /// when none is held, so repeated loads do not stack it.
        /// </summary>
        private void Init()
        {
            Inventory.Init();
            Inventory.OnInventoryUpdateObservers += OnProfileUpdated;

            OnProfileInitObservers?.Invoke(this);

            foreach (ItemAsset asset in GameInfo.Instance.defaultUnlocks)
            {
                if (asset.Count(Inventory) == 0)
                {
                    asset.AddToInventory(Inventory, 1);
                }
            }

            if (string.IsNullOrEmpty(SelectedVehicleId))
            {
                SelectedVehicleId = GameInfo.Instance.defaultVehicle.id;
            }

            if (string.IsNullOrEmpty(currentAvatarId))
            {
                currentAvatarId = GameInfo.Instance.avatarAssets[0].id;
            }
        }

        private void OnProfileUpdated(string id)
        {
            OnProfileUpdateObservers?.Invoke();
        }

        public static event ProfileDelegate OnProfileInitObservers;

        public static SaveMethod saveMethod;

        static PlayerProfile local_;

        /// <summary>
        /// Loads lazily on first read. With local saving, the load finishes before this returns.
        /// With server saving, local_ is assigned only in the reply callback. Either way it stays
        /// null if the loaded profile's id differs from LocalID.
        /// </summary>
        public static PlayerProfile local
        {
            get
            {
                if (local_ == null)
                {
                    Load();
                }

                return local_;
            }
        }

        /// <summary>
        /// The first read generates a GUID formatted with "N" (32 hex digits, no hyphens) and
        /// stores it, so later reads return the same id. ClearAll erases it, and the next read
        /// creates a new one.
        /// </summary>
        public static string LocalID
        {
            get
            {
                if (PlayerPrefs.HasKey(LOCAL_KEY))
                {
                    return PlayerPrefs.GetString(LOCAL_KEY);
                }

                string newId = Guid.NewGuid().ToString(FORMAT);

                PlayerPrefs.SetString(LOCAL_KEY, newId);

                return newId;
            }
            set
            {
                PlayerPrefs.SetString(LOCAL_KEY, value);
            }
        }

        /// <summary>
        /// Only a profile whose PlayerId equals LocalID becomes local; any other is logged and left
        /// unregistered.
        /// </summary>
        static void SetLocalPlayer(PlayerProfile myProfile)
        {
            if (myProfile.PlayerId == LocalID)
            {
                local_ = myProfile;
                Debug.Log("Local player set as " + local.PlayerId);
            }
            else
            {
                Debug.LogWarning("Local player NOT set as " + myProfile.PlayerId);
            }
        }

        public static PlayerProfile Create(string myId)
        {
            return new PlayerProfile
            {
                PlayerId = myId
            };
        }

        /// <summary>
        /// With no profile given, falls back to the local profile, whose getter loads it first if
        /// needed.
        /// </summary>
        public static void Save(ProfileDelegate callback = null, PlayerProfile myProfile = null)
        {
            if (myProfile == null)
            {
                if (local != null)
                {
                    myProfile = local;
                }
                else
                {
                    Debug.LogError("Cannot save null profile");
                }
            }

            if (saveMethod == SaveMethod.Server)
            {
                ServerSave(myProfile, callback);
                return;
            }

            SaveToPrefs(myProfile, callback);
        }

        public static void Load(ProfileDelegate callback = null, string profileId = "")
        {
            if (string.IsNullOrEmpty(profileId))
            {
                profileId = LocalID;
            }


            if (saveMethod == SaveMethod.Server)
            {
                ServerLoad(profileId, callback);
                return;
            }

            LoadFromPrefs(profileId, callback);
        }

        /// <summary>
        /// Serializes with ItemConverter.Settings, encrypts the text and stores it under the
        /// profile's PlayerId; the callback runs before this returns.
        /// </summary>
        static void SaveToPrefs(PlayerProfile myProfile, ProfileDelegate callback)
        {
            string serializedProfile = JsonConvert.SerializeObject(myProfile, Formatting.Indented, ItemConverter.Settings);

            Debug.Log("Saving profile to prefs: " + serializedProfile);

            string encryptedJson = EncryptionHelper.Encrypt(serializedProfile, KEY);

            PlayerPrefs.SetString(myProfile.PlayerId, encryptedJson);

            callback?.Invoke(myProfile);
        }

        static void ServerSave(PlayerProfile myProfile, ProfileDelegate callback)
        {
            if (myProfile == null)
            {
                Debug.LogError("Cannot save null profile.");
                return;
            }

            if (callback == null)
            {
                Debug.LogWarning("Save callback was set to null.");
            }

            // Built only for the log line; the message itself carries the profile object.
            var profileJson = JObject.FromObject(myProfile, ItemConverter.Serializer);

            Debug.Log("Sending profile to server: " + profileJson);

            ServerLink.Instance.SendMessage(new ProfileWrapper
            {
                Profile = myProfile,
                Operation = (int)ServerOperation.SaveProfile,
                PlayerId = myProfile.PlayerId
            },
            (JObject msg) =>
            {
                Debug.Log(myProfile.PlayerId + " saved to server.");
                callback?.Invoke(myProfile);
            });
        }

        /// <summary>
        /// When the key is missing, a fresh profile is saved before Init runs. The stored copy
        /// therefore lacks the default unlocks, vehicle and avatar that Init adds, until the next
        /// Save.
        /// </summary>
        static void LoadFromPrefs(string playerId, ProfileDelegate callback)
        {
            PlayerProfile loadedProfile;

            if (PlayerPrefs.HasKey(playerId))
            {
                string decryptedData = EncryptionHelper.Decrypt(PlayerPrefs.GetString(playerId), KEY);

                Debug.Log("Loading from prefs: " + decryptedData);

                loadedProfile = JsonConvert.DeserializeObject<PlayerProfile>(decryptedData, ItemConverter.Settings);

                SetLocalPlayer(loadedProfile);

                loadedProfile.Init();
            }
            else
            {
                loadedProfile = new PlayerProfile();
                loadedProfile.PlayerId = playerId;

                SaveToPrefs(loadedProfile, null);

                SetLocalPlayer(loadedProfile);

                loadedProfile.Init();
            }

            callback?.Invoke(loadedProfile);
        }

        static void ServerLoad(string myId, ProfileDelegate callback)
        {
            Debug.Log("Sending fetch profile message with Id " + myId);

            ServerLink.Instance.SendMessage(new ProfileWrapper
            {
                Operation = (int)ServerOperation.FetchProfile,
                PlayerId = myId
            },
            (JObject msg) =>
            {
                Debug.Log("Profile received from the server: " + msg);

                if (msg["Profile"] != null)
                {
                    var receivedProfile = (PlayerProfile)msg["Profile"].ToObject(
                        typeof(PlayerProfile), ItemConverter.Serializer
                    );

                    Debug.Log(receivedProfile.PlayerId + " loaded from server.");

                    SetLocalPlayer(receivedProfile);

                    receivedProfile.Init();

                    callback?.Invoke(receivedProfile);
                }
                else
                {
                    // A reply without a Profile field means nothing is stored. A new profile is
                    // created and initialized before it is saved, so unlike the prefs path the
                    // stored copy includes the defaults. The caller's callback runs once the save
                    // reply arrives.
                    var profile = Create(myId);

                    Debug.Log("Creating new profile " + profile.PlayerId + " to the server.");

                    SetLocalPlayer(profile);

                    profile.Init();

                    ServerSave(profile, callback);
                }
            });
        }

        /// <summary>
        /// Deletes every PlayerPrefs key, including saved profiles and LocalID, then writes the
        /// change to disk.
        /// </summary>
        public static void ClearAll()
        {
            PlayerPrefs.DeleteAll();

            PlayerPrefs.Save();
        }


        /// <summary>
        /// Replaces the profile with a fresh one that keeps the id, name and avatar, resets quests
        /// to 6 and sets LastQuestCollect to midnight of DailyQuest.DateNow's date. The save runs
        /// before Init, so the defaults that Init grants are missing from that stored copy.
        /// </summary>
        public static void Reset(PlayerProfile myProfile)
        {
            if (myProfile == null)
            {
                Debug.LogError("Cannot reset null profile.");
                return;
            }

            var newProfile = Create(myProfile.PlayerId);

            newProfile.Name = myProfile.Name;
            newProfile.currentAvatarId = myProfile.currentAvatarId;

            newProfile.availableQuests = 6;

            newProfile.LastQuestCollect = new DateTime(DailyQuest.DateNow.Year, DailyQuest.DateNow.Month, DailyQuest.DateNow.Day);

            if (saveMethod == SaveMethod.Server)
            {
                ServerSave(newProfile, null);
            }
            else
            {
                SaveToPrefs(newProfile, null);
            }

            SetLocalPlayer(newProfile);

            newProfile.Init();
        }

        /// <summary>
        /// Works like the other overload, but uses the default name and the first avatar asset, and
        /// falls back to LocalID when no id is given.
        /// </summary>
        public static void Reset(string playerId = "")
        {
            if (string.IsNullOrEmpty(playerId))
            {
                playerId = LocalID;
            }

            var profile = Create(playerId);

            profile.Name = "New Player";
            profile.currentAvatarId = GameInfo.Instance.avatarAssets[0].id;

            profile.availableQuests = 6;

            profile.LastQuestCollect = new DateTime(DailyQuest.DateNow.Year, DailyQuest.DateNow.Month, DailyQuest.DateNow.Day);

            if (saveMethod == SaveMethod.Server)
            {
                ServerSave(profile, null);
            }
            else
            {
                SaveToPrefs(profile, null);
            }

            SetLocalPlayer(profile);

            profile.Init();
        }

        /// <summary>
        /// Payload for ServerLink messages; fetch requests leave Profile unset.
        /// </summary>
        public class ProfileWrapper : ServerLink.Message
        {
            public string PlayerId;

            public PlayerProfile Profile;
        }
    }
}
