/*
 * Singleton that loads the localized text table for the selected language from a Resources JSON
 * file. Entries are cached in static collections shared by every instance: a dictionary keyed by
 * text key and a list of game tips. Loading runs as a coroutine that clears both caches, stores
 * each parsed entry through SetLocalizedTextArchetype, then refreshes the HHUILabels under the
 * current HUD controller and the crest texts, with a loading indicator around the work. Assigning
 * a different SelectLanguage triggers a reload. Getters return the cached entry, or a fresh copy
 * when its text contains "{0}" or "%VALUE%"; label setters apply the text, and optionally the
 * entry's colors and effects, to NGUI labels.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.UnityCommon;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Frontend;
//
// NGUI

namespace Telnolor.HiddenHeart.Archetype
{

    public class HHLocalizedTextDataManager : NxSingleton<HHLocalizedTextDataManager>
    {
        /// <summary>
        /// Keyed by TextKey; every loaded entry lands here, including game tips.
        /// </summary>
        protected static Dictionary<string, HHLocalizedTextArchetype> LocalizedTexts = new Dictionary<string, HHLocalizedTextArchetype>();
        /// <summary>
        /// Entries with category 3 or a key containing "GAMETIP_LOADING_TEXT_"; they are stored
        /// both here and in LocalizedTexts.
        /// </summary>
        public static List<HHLocalizedTextArchetype> GameTipLocalizedTexts = new List<HHLocalizedTextArchetype>();

        /// <summary>
        /// Starts as default(SystemLanguage), which is Afrikaans; the code treats Afrikaans as no
        /// choice made and maps it to English.
        /// </summary>
        private static SystemLanguage _SelectLanguage;
        public static SystemLanguage SelectLanguage
        {
            get
            {
                // Resolution order: a nonzero player setting wins; otherwise a Korean device
                // language is adopted and written back to the setting; otherwise the last stored
                // value is kept. Example: setting 0, English device, nothing stored, so the value
                // stays Afrikaans and is returned as English.
                if (Singleton<HHPlayerSetting>.instance.ToggleSelectedLanguage != 0)
                {
                    _SelectLanguage = (SystemLanguage)Singleton<HHPlayerSetting>.instance.ToggleSelectedLanguage;
                }
                else if (Application.systemLanguage == SystemLanguage.Korean)
                {
                    _SelectLanguage = SystemLanguage.Korean;
                    Singleton<HHPlayerSetting>.instance.ToggleSelectedLanguage = (int)SystemLanguage.Korean;
                }
                
                if(_SelectLanguage == SystemLanguage.Afrikaans)
                {
                    _SelectLanguage = SystemLanguage.English;
                }
                
                return _SelectLanguage;
            }
            set
            {
                // Afrikaans and the current value are ignored. The getter still gives a nonzero
                // player setting priority, so the value assigned here is what the getter returns
                // only while that setting is zero.
                if (value != SystemLanguage.Afrikaans && value != _SelectLanguage)
                {
                    _SelectLanguage = value;
                    instance.ReloadLocalizedText();
                }
            }
        }

        void OnEnable()
        {
            // The caches are static and outlive this component, so a later enable reloads only if
            // either collection is empty.
            if (LocalizedTexts.Count == 0 || GameTipLocalizedTexts.Count == 0)
            {
                ReloadLocalizedText();
            }
        }
        
        public void ReloadLocalizedText()
        {
            // Both caches are cleared before the coroutine first runs, so lookups return null or
            // empty strings until the new entries are stored.
            LocalizedTexts.Clear();
            GameTipLocalizedTexts.Clear();
            StartCoroutine(LoadLocalizedTextData());
        }
                
        IEnumerator LoadLocalizedTextData()
        {
            // Stand-by loading indicater
            if((HHGameHUDControllerBase.instance as HHFrontendController) != null)
            {
                FBLoadingIndicator.instance.Play();
            }

			// Load localized text data using json data.
            string path = string.Format("LocalizedData/LocalizedText_{0}", SelectLanguage.ToString());
            TextAsset LocalizedTextJson = Resources.Load(path, typeof(TextAsset)) as TextAsset;

            // The file must be a JSON array; each element is cast to JSON and turned into an
            // archetype.
            List<object> LocalizedTextObjs = JSON.ParseArray(LocalizedTextJson.text);
            for (int i = 0, count = LocalizedTextObjs.Count; i < count; ++i)
            {
                SetLocalizedTextArchetype(new HHLocalizedTextArchetype(LocalizedTextObjs[i] as JSON));
                
                // yield per 30%
                if (i % Mathf.Max(1, (int)(count * 0.3)) == 0)
                    yield return null;
            }

            // One more frame passes after the last entry is stored and before labels are
            // refreshed.
            yield return null;
            
			// Reload
            if (HHGameHUDControllerBase.instance != null)
            {
                // Without the includeInactive flag, Unity returns only labels on active objects,
                // so inactive labels keep their old text until refreshed elsewhere.
                HHUILabel[] lbls = HHGameHUDControllerBase.instance.GetComponentsInChildren<HHUILabel>();
                for (int i = 0, count = lbls.Length; i < count; ++i)
                {
                    lbls[i].SetLocalizedText();
                }
            }
            
            // Reset the skill description localized text.
            HHGameHUDHelper.ResetCrestLocalizedText();
            
            // Stop Loading indicator
            if((HHGameHUDControllerBase.instance as HHPreFrontendController) == null)
            {
                FBLoadingIndicator.instance.Stop();
            }
        }	
        
        #region Setter
        /// <summary>
        /// Null or empty arrays do nothing; each element goes through the single-entry overload.
        /// </summary>
        public void SetLocalizedTextArchetype(HHLocalizedTextArchetype[] LocalizedTextDatas)
        {
            if (LocalizedTextDatas == null)
                return;
            
            if (LocalizedTextDatas.Length == 0)
                return;

            for (int i = 0, len = LocalizedTextDatas.Length; i < len; ++i)
            {
                SetLocalizedTextArchetype(LocalizedTextDatas[i]);
            }
        }

        /// <summary>
        /// Same as the array overload, for lists.
        /// </summary>
        public void SetLocalizedTextArchetype(List<HHLocalizedTextArchetype> LocalizedTextDataList)
        {
            if (LocalizedTextDataList == null)
                return;
            
            if (LocalizedTextDataList.Count == 0)
                return;

            for (int i = 0, len = LocalizedTextDataList.Count; i < len; ++i)
            {
                SetLocalizedTextArchetype(LocalizedTextDataList[i]);
            }
        }

        /// <summary>
        /// Null entries are skipped; game-tip entries are added to the tip list as well as to the
        /// keyed dictionary.
        /// </summary>
        public void SetLocalizedTextArchetype(HHLocalizedTextArchetype LocalizedTextData)
        {
            if (LocalizedTextData == null)
                return;

            if (LocalizedTextData.LocalizedTextCategory == 3 || LocalizedTextData.TextKey.Contains("GAMETIP_LOADING_TEXT_"))
            {
                GameTipLocalizedTexts.AddUnique(LocalizedTextData);
            }

            LocalizedTexts.AddUnique(LocalizedTextData.TextKey, LocalizedTextData);
        }
        #endregion

        #region Getter
        /// <summary>
        /// Returns null for an empty key or an unknown key. Example: "Gold {0}" contains a
        /// placeholder, so the caller gets a new copy, while plain "Start" returns the cached
        /// instance itself.
        /// </summary>
        public HHLocalizedTextArchetype GetLocalizedText(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            
            HHLocalizedTextArchetype info;
            if (LocalizedTexts.TryGetValue(key, out info))
            {
				// Text contain templete or varible
                if (info.TextValue.IndexOf("{0}") >= 0 || info.TextValue.IndexOf("%VALUE%") >= 0) 
                {
					// Need New object
                    return new HHLocalizedTextArchetype(info);
                }
                else
                {
                    return info;
                }
            }
            return null;
        }

        public string GetLocalizedTextValue(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            
            // The result is the entry's text, or an empty string when the key is empty or not
            // found.
            HHLocalizedTextArchetype hHLocalizedText = GetLocalizedText(key);
            return(hHLocalizedText != null)? hHLocalizedText.TextValue : string.Empty;
        }
        
        /// <summary>
        /// Reverse lookup: scans every entry and compares text with case-sensitive Equals, taking
        /// the first match in dictionary enumeration order, with the same copy rule for
        /// placeholders.
        /// </summary>
        public HHLocalizedTextArchetype GetLocalizedTextForValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            
            HHLocalizedTextArchetype info = null;
            foreach(HHLocalizedTextArchetype temp in LocalizedTexts.Values)
            {
                if(temp.TextValue.Equals(value))
                {
                    if (temp.TextValue.IndexOf("{0}") >= 0 || temp.TextValue.IndexOf("%VALUE%") >= 0) 
                    {
                        info = new HHLocalizedTextArchetype(temp);
                    }
                    else
                    {
                        info = temp;
                    }
                    break;
                }
            }
            return info;
        }
        
        public HHLocalizedTextArchetype GetGameTipTextArchetype()
        {
            if (GameTipLocalizedTexts.Count == 0)
            {
                return null;
            }
            
            // The int overload of Random.Range excludes the maximum, so the index falls in 0 to
            // Count-1.
            return GameTipLocalizedTexts[UnityEngine.Random.Range(0, GameTipLocalizedTexts.Count)];
        }
        
        /// <summary>
        /// Exact key match over the tip list only; unlike GetLocalizedText, it returns the cached
        /// instance even for placeholder texts.
        /// </summary>
        public HHLocalizedTextArchetype GetGameTipTextArchetype(string TextKey)
        {
            if (GameTipLocalizedTexts.Count == 0)
            {
                return null;
            }
            
            for (int i = 0, len = GameTipLocalizedTexts.Count; i < len; ++i)
            {
                if (GameTipLocalizedTexts[i].TextKey.Equals(TextKey))
                {
                    return GameTipLocalizedTexts[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup and placeholder copy rule as GetLocalizedText.
        /// </summary>
        public HHLocalizedTextArchetype GetGameDataLocalizedArchetype(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            HHLocalizedTextArchetype info;
            if (LocalizedTexts.TryGetValue(key, out info))
            {
                if (info.TextValue.IndexOf("{0}") >= 0 || info.TextValue.IndexOf("%VALUE%") >= 0)
                {
                    return new HHLocalizedTextArchetype(info);
                }
                else
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the text straight from the cache with no copy, returning an empty string for an
        /// empty or unknown key.
        /// </summary>
        public string GetGameDataLocalizedText(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            HHLocalizedTextArchetype info;
            if (LocalizedTexts.TryGetValue(key, out info))
            {
                return info.TextValue;
            }
            return string.Empty;            
        }
        
        /// <summary>
        /// Descriptions are stored under the key with a trailing "D", for example "SKILL01" looks
        /// up "SKILL01D".
        /// </summary>
        public string GetGameDataLocalizedTextDesctiprion(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            HHLocalizedTextArchetype info;
            if (LocalizedTexts.TryGetValue(string.Format("{0}D", key), out info))
            {
                return info.TextValue;
            }
            return string.Empty;            
        }
        
        /// <summary>
        /// Character names use "CID" plus the ID zero-padded to at least four digits: 7 gives
        /// "CID0007", 12345 gives "CID12345". IDs of zero or below return an empty string.
        /// </summary>
        public string GetGameDataLocalizedTextCharacterName(int CID)
        {
            if (CID <= 0)
            {
                return string.Empty;
            }

            HHLocalizedTextArchetype info;
            if (LocalizedTexts.TryGetValue(string.Format("CID{0:0000}", CID), out info))
            {
                return info.TextValue;
            }
            return string.Empty;            
        }    
        #endregion
        
        #region Game Setting
        #region Group
        /// <summary>
        /// Null or empty arrays are skipped; each element is localized using its own key.
        /// </summary>
        public void SetLabelLocalizedText(ref HHUILabel[] Labels)
        {
            if (Labels == null)
                return;

            if (Labels.Length == 0)
                return;

            for (int i = 0; i < Labels.Length; ++i)
            {
                SetLabelLocalizedText(ref Labels[i]);
            }
        }
        #endregion
        
        #region NGUI UILabel
        /// <summary>
        /// Uses the label's own LocalizedTextKey and its UsedLocalDataColor flag.
        /// </summary>
        public void SetLabelLocalizedText(ref HHUILabel label)
        {
            SetLabelLocalizedText(ref label, label.LocalizedTextKey);
        }

        /// <summary>
        /// A UILabel that is really an HHUILabel follows its own color flag; a plain UILabel always
        /// gets the entry's colors.
        /// </summary>
        public void SetLabelLocalizedText(ref UILabel label, string key)
        {
            HHUILabel hhuiLabel = label as HHUILabel;
            if (hhuiLabel != null)
            {
                SetLabelLocalizedText(ref hhuiLabel, key);
            }
            else
            {
                SetLabelLocalizedText(ref label, key, true);
            }
        }
        
        public void SetLabelLocalizedText(ref UILabel label, string key, bool UsedLocalDataColor)
        {
            // Does nothing outside play mode, for a null label or an empty key; an unknown key
            // also leaves the label unchanged.
            if (!Application.isPlaying || label == null || string.IsNullOrEmpty(key))
            {
                return;
            }
            
            HHLocalizedTextArchetype info = GetLocalizedText(key);
            if (info == null)
            {
                return;
            }
            
            label.text = info.TextValue;
            if (UsedLocalDataColor)
            {
                label.color = info.Normal;
                label.applyGradient = info.IsGradation;
                label.gradientTop = info.GradationTop;
                label.gradientBottom = info.GradationBottom;
                // Outline wins over shadow. If neither applies, the effect is None and the effect
                // color is set to white.
                label.effectStyle = info.IsOutline ? UILabel.Effect.Outline : (info.IsShadow ? UILabel.Effect.Shadow : UILabel.Effect.None);
                label.effectColor = info.IsOutline ? info.Outline : (info.IsShadow ? info.Shadow : Color.white);
            }
        }
        #endregion

        #region HiddenHeart UILabel
        /// <summary>
        /// Resolves the key to an entry, then applies it with the label's own color flag.
        /// </summary>
        public void SetLabelLocalizedText(ref HHUILabel label, string LocalDataKey)
        {
            if (label == null || string.IsNullOrEmpty(LocalDataKey))
            {
                return;
            }
            
            HHLocalizedTextArchetype info = GetLocalizedText(LocalDataKey);
            if (info == null)
            {
                return;
            }

            SetLabelLocalizedText(ref label, info, label.UsedLocalDataColor);                
        }
        
        public void SetLabelLocalizedText(ref HHUILabel label, HHLocalizedTextArchetype localData)
        {
            SetLabelLocalizedText(ref label, localData, label.UsedLocalDataColor);    
        }
        
        /// <summary>
        /// Same rules as the UILabel path, but takes an entry directly, so the text can come from a
        /// copy changed by the caller.
        /// </summary>
        public void SetLabelLocalizedText(ref HHUILabel label, HHLocalizedTextArchetype localData, bool UsedLocalDataColor)
        {
            if (!Application.isPlaying || label == null || localData == null)
            {
                return;
            }
            label.text = localData.TextValue;
            if (UsedLocalDataColor)
            {
                label.color = localData.Normal;
                label.applyGradient = localData.IsGradation;
                label.gradientTop = localData.GradationTop;
                label.gradientBottom = localData.GradationBottom;
                label.effectStyle = localData.IsOutline ? UILabel.Effect.Outline : (localData.IsShadow ? UILabel.Effect.Shadow : UILabel.Effect.None);
                label.effectColor = localData.IsOutline ? localData.Outline : (localData.IsShadow ? localData.Shadow : Color.white);
            }
        }        
        #endregion        
        #endregion        
    }
}
