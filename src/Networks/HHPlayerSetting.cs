/*
 * Holds the player's client settings in a singleton: the constructor loads each from
 * EncryptedPlayerPrefs, and each property setter writes its value back. Auto-battle and the
 * recording flag are stored per match type. MatchStarting records the type and reloads both flags,
 * and later setter saves go to that type's key. The BGM and SFX toggles become volumes taken from
 * defaults that SetConfigure reads from the config file. Notice, used items and the rating prompt
 * use keys that include the user's nickname, and are loaded on first read.
 */
using System;

using UnityEngine;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.Music;
using Telnolor.Engine.Configurations;

namespace Telnolor.HiddenHeart.Networks
{
	public sealed class HHPlayerSetting : Singleton<HHPlayerSetting>
	{
        /// <summary>
        /// Found lazily through NxWorldInfo in ToggleBGM and SetVolume, then reused.
        /// </summary>
        private NxSongPlayer SongPlayer;

        public HHPlayerSetting()
        {
            _ToggleAutoBattle = EncryptedPlayerPrefs.GetBoolean("ToggleAutoBattle", false);
            _ToggleBGM = EncryptedPlayerPrefs.GetBoolean("ToggleBGM", true);
            _ToggleSFX = EncryptedPlayerPrefs.GetBoolean("ToggleSFX", true);
            _ToggleBloom = EncryptedPlayerPrefs.GetBoolean("ToggleBloom", false);
            _ToggleManualSkillEffect = EncryptedPlayerPrefs.GetBoolean("ToggleManualSkillEffect", true);
            _ToggleSelectedLanguage = EncryptedPlayerPrefs.GetInt("ToggleSelectedLanguage", 0);
            // The default is SleepTimeout.SystemSetting, the same as the field initializer.
            _sleepTimeout = EncryptedPlayerPrefs.GetInt("sleepTimeout", -2);
            _bRecordEveryplay = EncryptedPlayerPrefs.GetBoolean("bRecordEveryplay", false);
            // The stored key is AlertSetting_SinglePlayTicket, not the property's name; the setter
            // uses the same key, so both must change together.
            _AlertSetting_ScenarioPlayTicket = EncryptedPlayerPrefs.GetBoolean("AlertSetting_SinglePlayTicket", true);
            _AlertSetting_RefreshShop = EncryptedPlayerPrefs.GetBoolean("AlertSetting_RefreshShop", true);
            _AlertSetting_CrestFormChange = EncryptedPlayerPrefs.GetBoolean("AlertSetting_CrestFormChange", true);

            // At this point the defaults are still the field initializers, 0.56 and 1.0, because
            // SetConfigure can only be called on an instance that already exists. For example, a
            // stored ToggleBGM of false gives VolumeBGM 0.
            VolumeBGM = _ToggleBGM ? DefaultVolumeBGM : 0;
            VolumeSFX = _ToggleSFX ? DefaultVolumeSFX : 0;

            _GuestID = EncryptedPlayerPrefs.GetString("GuestID", string.Empty);
            _ExternalID = EncryptedPlayerPrefs.GetString("ExternalID", string.Empty);

            _bWatchHelpVideo_SquadManagementScene = EncryptedPlayerPrefs.GetBoolean("bWatchHelpVideo_SquadManagementScene", false);
            _bWatchHelpVideo_RefineryScene = EncryptedPlayerPrefs.GetBoolean("bWatchHelpVideo_RefineryScene", false);
        }

        /// <summary>
        /// Reads both defaults from the "Game" section, falling back to the same numbers as the
        /// initializers. It does not recompute VolumeBGM or VolumeSFX; those change only when a
        /// toggle is set again.
        /// </summary>
        public void SetConfigure()
        {
            DefaultVolumeBGM = NxConfigureFileManager.instance.GetConfig<float>("Game", "Telnolor.HiddenHeart.Networks.HHPlayerSetting", "DefaultVolumeBGM", 0.56f);
            DefaultVolumeSFX = NxConfigureFileManager.instance.GetConfig<float>("Game", "Telnolor.HiddenHeart.Networks.HHPlayerSetting", "DefaultVolumeSFX", 1.0f);
        }


		#region Auto Battle
		private bool _ToggleAutoBattle = false;

		public bool ToggleAutoBattle
		{
			get { return _ToggleAutoBattle; }
			set 
			{
				_ToggleAutoBattle = value; 
				SaveAutoBattle();
			}
		}
        /// <summary>
        /// The current match type, which picks the keys used by SaveAutoBattle and
        /// SaveRecordEveryplay. It is set by MatchStarting or UpdateRecordEveryplay.
        /// </summary>
        private MatchType _MatchType;
        /// <summary>
        /// Single and Multi share one key and Adventure has its own. Raid, IntroduceRaid, Arena,
        /// ResultCheck and other types are not saved, so a change there lasts only until the next
        /// load.
        /// </summary>
        private void SaveAutoBattle()
        {
            switch (_MatchType)
            {
                case MatchType.Single:
                case MatchType.Multi:
                    {
                        EncryptedPlayerPrefs.SetBoolean("ToggleAutoBattle", _ToggleAutoBattle);
                        break;
                    }
                case MatchType.Raid:
                case MatchType.IntroduceRaid:
                    {
                        break;
                    }
                case MatchType.Adventure:
                    {
                        EncryptedPlayerPrefs.SetBoolean("ToggleAutoBattle.Adventure", _ToggleAutoBattle);
                        break;
                    }
                case MatchType.Arena:
                    {
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// The parameter hides the field, hence this._MatchType. Stored values are loaded for
        /// Single, Multi and Adventure. Raid, IntroduceRaid, Arena and unknown types force true,
        /// and ResultCheck forces false. The recording flag is then reloaded for the same type.
        /// </summary>
        public void MatchStarting(MatchType _MatchType)
        {
            this._MatchType = _MatchType;
            switch (_MatchType)
            {
                case MatchType.Single:
                case MatchType.Multi:
                    {
                        _ToggleAutoBattle = EncryptedPlayerPrefs.GetBoolean("ToggleAutoBattle", false);
                        break;
                    }
                case MatchType.Raid:
                case MatchType.IntroduceRaid:
                    {
                        _ToggleAutoBattle = true;
                        break;
                    }
                case MatchType.Adventure:
                    {
                        _ToggleAutoBattle = EncryptedPlayerPrefs.GetBoolean("ToggleAutoBattle.Adventure", false);
                        break;
                    }
                case MatchType.Arena:
                    {
                        _ToggleAutoBattle = true;
                        break;
                    }
                case MatchType.ResultCheck:
                    {
                        _ToggleAutoBattle = false;
                        break;
                    }
                default:
                    {
                        _ToggleAutoBattle = true;
                        break;
                    }
            }
            UpdateRecordEveryplay(_MatchType);
		}
		#endregion

		#region BGM
		private float _DefaultVolumeBGM = 0.56f;

		public float DefaultVolumeBGM
		{
			get { return _DefaultVolumeBGM; }
			private set { _DefaultVolumeBGM = value; }
		}
		/// <summary>
		/// Set from the toggle, or directly by SetVolume, which leaves ToggleBGM unchanged.
		/// </summary>
		public float VolumeBGM = 0.56f;
		
		private bool _ToggleBGM = true;

		public bool ToggleBGM
		{
			get { return _ToggleBGM; }
			set 
			{
				// The old value is still in _ToggleBGM while the checks below run, which is how an
				// off-to-on change is detected; the field is assigned last.
				EncryptedPlayerPrefs.SetBoolean("ToggleBGM", value);

                if (SongPlayer == null)
                {
                    SongPlayer = NxWorldInfo.GetComponentHelper<NxSongPlayer>();
                }

                VolumeBGM = value ? DefaultVolumeBGM : 0;
                // Music is replayed only on an off-to-on change, and only when a song player
                // exists and the game info is an HHGame. Setting true while already on does not
                // replay.
                if (_ToggleBGM != value && value == true && SongPlayer != null && NxWorldInfo.instance.GameInfo as HHGame != null)
                {
                    (NxWorldInfo.instance.GameInfo as HHGame).PlayMusic();
                }
                if (SongPlayer != null && value == false)
                {
                    SongPlayer.Stop();
                }

                _ToggleBGM = value;
			}
		}

        public float GetVolume()
        {
            return VolumeBGM;
        }

        /// <summary>
        /// The song player is looked up only when the world info exists and is not marked for
        /// deletion. Every AudioSource on it is set to the volume, and so is the player itself.
        /// VolumeBGM is updated even when no song player is found.
        /// </summary>
        public void SetVolume(float volume)
        {
            if (SongPlayer == null && NxWorldInfo.instance != null && NxWorldInfo.instance.bDeleteMe == false)
            {
                SongPlayer = NxWorldInfo.GetComponentHelper<NxSongPlayer>();
            }

            if (SongPlayer != null)
            {
                AudioSource[] audioSources = SongPlayer.GetComponents<AudioSource>();
                for (int i = 0, iCount = audioSources != null ? audioSources.Length : 0; i < iCount; ++i)
                {
                    if (audioSources[i] != null)
                    {
                        audioSources[i].volume = volume;
                    }
                }

                SongPlayer.SetVolume(volume);
            }

            VolumeBGM = volume;
        }
		#endregion

		#region SFX
		private float _DefaultVolumeSFX = 1.0f;

		public float DefaultVolumeSFX
		{
			get { return _DefaultVolumeSFX; }
			private set { _DefaultVolumeSFX = value; }
		}
		public float VolumeSFX = 1;
		
		private bool _ToggleSFX = true;

		public bool ToggleSFX
		{
			get { return _ToggleSFX; }
			set 
			{ 
				_ToggleSFX = value;
				EncryptedPlayerPrefs.SetBoolean("ToggleSFX", value);

				// Turning SFX back on restores DefaultVolumeSFX, not any earlier value.
				VolumeSFX = value ? DefaultVolumeSFX : 0;
			}
		}
		#endregion


		#region Others
		private bool _ToggleBloom = false;

		public bool ToggleBloom
		{
			get { return _ToggleBloom; }
			set 
			{ 
				_ToggleBloom = value;
				EncryptedPlayerPrefs.SetBoolean("ToggleBloom", value);
			}
		}

		private bool _ToggleManualSkillEffect = true;
		public bool ToggleManualSkillEffect
		{
			get { return _ToggleManualSkillEffect; }
			set
			{
				_ToggleManualSkillEffect = value;
				EncryptedPlayerPrefs.SetBoolean("ToggleManualSkillEffect", value);
			}
		}

		private int _ToggleSelectedLanguage = 0;

		public int ToggleSelectedLanguage
		{
			get { return _ToggleSelectedLanguage; }
			set 
			{ 
				_ToggleSelectedLanguage = value;
				EncryptedPlayerPrefs.SetInt("ToggleSelectedLanguage", _ToggleSelectedLanguage);
			}
		}

		private int _sleepTimeout = (int)SleepTimeout.SystemSetting;
		public int sleepTimeout
		{
			get { return _sleepTimeout; }
			set
			{
				_sleepTimeout = value;
				EncryptedPlayerPrefs.SetInt("sleepTimeout", value);
				// The setter saves the value and applies it to the screen at once.
				Screen.sleepTimeout = _sleepTimeout;
			}
		}

		public bool ToggleSleepTimeout
		{
			// True only for NeverSleep. Setting false writes SystemSetting, so a custom value such
			// as 30 from sleepTimeout reads as false and is replaced.
			get { return _sleepTimeout == (int)SleepTimeout.NeverSleep; }
			set
			{
				_sleepTimeout = value ? (int)SleepTimeout.NeverSleep : (int)SleepTimeout.SystemSetting;
				EncryptedPlayerPrefs.SetInt("sleepTimeout", _sleepTimeout);
				Screen.sleepTimeout = _sleepTimeout;
			}
		}

		/// <summary>
		/// Sets Screen.sleepTimeout back to the stored value without saving it.
		/// </summary>
		public void ResetSleepTimeout()
		{
			Screen.sleepTimeout = _sleepTimeout;
		}

		private bool _bRecordEveryplay = false;
        public bool bRecordEveryplay
        {
            get { return _bRecordEveryplay; }
            set
            {
                _bRecordEveryplay = value;
                SaveRecordEveryplay();
            }
        }
        /// <summary>
        /// Same scheme as auto-battle, but Raid and IntroduceRaid share the RAID key and Arena has
        /// its own key. ResultCheck and other types are not saved.
        /// </summary>
        private void SaveRecordEveryplay()
        {
            switch (_MatchType)
            {
                case MatchType.Single:
                case MatchType.Multi:
                    {
                        EncryptedPlayerPrefs.SetBoolean("bRecordEveryplay", _bRecordEveryplay);
                        break;
                    }
                case MatchType.Raid:
                case MatchType.IntroduceRaid:
                    {
                        EncryptedPlayerPrefs.SetBoolean("bRecordEveryplay.RAID", _bRecordEveryplay);
                        break;
                    }
                case MatchType.Adventure:
                    {
                        EncryptedPlayerPrefs.SetBoolean("bRecordEveryplay.Adventure", _bRecordEveryplay);
                        break;
                    }
                case MatchType.Arena:
                    {
                        EncryptedPlayerPrefs.SetBoolean("bRecordEveryplay.Arena", _bRecordEveryplay);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Loads the flag for the given type, false if never stored; ResultCheck and unknown types
        /// force false. It also sets the current match type, so later saves go to this type's key.
        /// </summary>
        public void UpdateRecordEveryplay(MatchType _MatchType)
        {
            this._MatchType = _MatchType;
            switch (_MatchType)
            {
                case MatchType.Single:
                case MatchType.Multi:
                    {
                        _bRecordEveryplay = EncryptedPlayerPrefs.GetBoolean("bRecordEveryplay", false);
                        break;
                    }
                case MatchType.Raid:
                case MatchType.IntroduceRaid:
                    {
                        _bRecordEveryplay = EncryptedPlayerPrefs.GetBoolean("bRecordEveryplay.RAID", false);
                        break;
                    }
                case MatchType.Adventure:
                    {
                        _bRecordEveryplay = EncryptedPlayerPrefs.GetBoolean("bRecordEveryplay.Adventure", false);
                        break;
                    }
                case MatchType.Arena:
                    {
                        _bRecordEveryplay = EncryptedPlayerPrefs.GetBoolean("bRecordEveryplay.Arena", false);
                        break;
                    }
                case MatchType.ResultCheck:
                    {
                        _bRecordEveryplay = false;
                        break;
                    }
                default:
                    {
                        _bRecordEveryplay = false;
                        break;
                    }
            }
        }

		/// <summary>
		/// Held in memory only; nothing is saved.
		/// </summary>
		public Vector2 ScreenOriginalSize
		{
			get;
			set;
		}

		private bool _bWatchHelpVideo_SquadManagementScene = false;
		public bool bWatchHelpVideo_SquadManagementScene
		{
			get { return _bWatchHelpVideo_SquadManagementScene; }
			set
			{
				_bWatchHelpVideo_SquadManagementScene = value;
				EncryptedPlayerPrefs.SetBoolean("bWatchHelpVideo_SquadManagementScene", value);
			}
		}

        private bool _bWatchHelpVideo_RefineryScene = false;
        public bool bWatchHelpVideo_RefineryScene
        {
            get { return _bWatchHelpVideo_RefineryScene; }
            set
            {
                _bWatchHelpVideo_RefineryScene = value;
                EncryptedPlayerPrefs.SetBoolean("bWatchHelpVideo_RefineryScene", value);
            }
        }
		#endregion

		#region Alert Setting
		private bool _AlertSetting_ScenarioPlayTicket;
		public bool AlertSetting_ScenarioPlayTicket
		{ 
			get { return _AlertSetting_ScenarioPlayTicket; }
			set
			{
				_AlertSetting_ScenarioPlayTicket = value;
				EncryptedPlayerPrefs.SetBoolean("AlertSetting_SinglePlayTicket", value);
			}
		}

		private bool _AlertSetting_RefreshShop;
		public bool AlertSetting_RefreshShop
		{ 
			get { return _AlertSetting_RefreshShop; }
			set
			{
				_AlertSetting_RefreshShop = value;
				EncryptedPlayerPrefs.SetBoolean("AlertSetting_RefreshShop", value);
			}
		}

		private bool _AlertSetting_CrestFormChange;
		public bool AlertSetting_CrestFormChange
		{ 
			get { return _AlertSetting_CrestFormChange; }
			set
			{
				_AlertSetting_CrestFormChange = value;
				EncryptedPlayerPrefs.SetBoolean("AlertSetting_CrestFormChange", value);
			}
		}
		#endregion

		#region Guest ID
		private string _GuestID;
		public string GuestID
		{
			get { return _GuestID; }
			set
			{
				_GuestID = value;
				EncryptedPlayerPrefs.SetString("GuestID", value);
			}
		}
		#endregion

		#region External ID
		private string _ExternalID;
		public string ExternalID
		{
			get { return _ExternalID; }
			set
			{
				_ExternalID = value;
				EncryptedPlayerPrefs.SetString("ExternalID", value);
			}
		}
		#endregion

		#region Toggle Notice
		private string _ToggleNotice;
		public string ToggleNotice
		{
			get 
			{
				// The cache is refilled only while it is empty, so an empty stored value is read
				// again on every get. HHNetworkPlayer.instance.UserInfo must be available here and
				// in the setter, since the key includes the nickname.
				if (string.IsNullOrEmpty(_ToggleNotice))
				{
					_ToggleNotice = EncryptedPlayerPrefs.GetString(string.Format("ToggleNotice-{0}", HHNetworkPlayer.instance.UserInfo.NickName));
				}
				return _ToggleNotice;
			}
			set 
			{ 
				_ToggleNotice = value;
				EncryptedPlayerPrefs.SetString(string.Format("ToggleNotice-{0}", HHNetworkPlayer.instance.UserInfo.NickName), value);
			}
		}
		#endregion

		#region UsedPersistItems
		private string _UsedPersistItems;
		public string UsedPersistItems
		{
			get 
			{
				if (string.IsNullOrEmpty(_UsedPersistItems))
				{
					_UsedPersistItems = EncryptedPlayerPrefs.GetString(string.Format("UsedPersistItems-{0}", HHNetworkPlayer.instance.UserInfo.NickName));
				}
				return _UsedPersistItems; 
			}
			set
			{
				_UsedPersistItems = value;
				EncryptedPlayerPrefs.SetString(string.Format("UsedPersistItems-{0}", HHNetworkPlayer.instance.UserInfo.NickName), value);
			}
		}
		#endregion

		#region RateMyApp
		/// <summary>
		/// Saved as int, so changing the numeric values would change the meaning of stored values.
		/// </summary>
		public enum RateMyAppState
		{
            None = 0,
            View,
            Later,
            Cancel,
            Complete
		}
		private RateMyAppState _RateMyApp = RateMyAppState.None;
		public RateMyAppState RateMyApp
		{
			get 
			{
				// A stored Later is turned into None on load, so it lasts only while the same
				// instance keeps it. A cache holding None is read from prefs again on every get.
				if(_RateMyApp == RateMyAppState.None)
				{
					_RateMyApp = (RateMyAppState)EncryptedPlayerPrefs.GetInt(string.Format("RateMyApp-{0}", HHNetworkPlayer.instance.UserInfo.NickName), (int)RateMyAppState.None);

					if (_RateMyApp == RateMyAppState.Later)
					{
						_RateMyApp = RateMyAppState.None;
					}
				}
				return _RateMyApp; 
			}
			set
			{
				_RateMyApp = value;
				EncryptedPlayerPrefs.SetInt(string.Format("RateMyApp-{0}", HHNetworkPlayer.instance.UserInfo.NickName), (int)value);
			}
		}
		#endregion

		/// <summary>
		/// Goes through the setters, so the values are saved too. Auto-battle is written only for
		/// match types whose key SaveAutoBattle writes.
		/// </summary>
		public void Reset()
		{
            ToggleAutoBattle = false;
            GuestID = string.Empty;
            ExternalID = string.Empty;
		}
	}
}
