/*
 * Collects shared static helpers for the game: name tables and Type constants, string parsers that
 * turn comma-separated and nested data text into arrays, package-path conversions, Spine animation
 * blend and notify lookups, easing curves, segment-versus-circle tests, a cache of compiled prefix
 * regexes, and device information gathering. The parsers split on ',' first and then on an inner
 * separator. Most of them return null for null or empty input rather than an empty array. The two
 * regex getters share one dictionary. GetDeviceInfo fills the SystemInfo fields first and then
 * hands the same record to AndroidDeviceInfo to add the phone and build fields.
 */
using UnityEngine;
using System;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;

using System.Collections.Generic;
using Telnolor.HiddenHeart.SpineExtends;

using System.Text;
using System.Text.RegularExpressions;       // for Regex

using Telnolor.QuariTra;

namespace Telnolor.HiddenHeart
{
/// <summary>
/// 專案輔助方法
/// </summary>
public static class HHHelper
{
    // ------------ String format for layouts ---------
    public static readonly string[] NumType0_Names = {
		"Num_Type0_0",
		"Num_Type0_1",
		"Num_Type0_2",
		"Num_Type0_3",
		"Num_Type0_4",
		"Num_Type0_5",
		"Num_Type0_6",
		"Num_Type0_7",
		"Num_Type0_8",
		"Num_Type0_9",
	};
    /// <summary>
    /// Each NumTypeN_Names array has ten entries, and index d holds the name for digit d, so a
    /// digit value maps straight to its name: NumType1_Names[7] is "Num_Type1_7".
    /// </summary>
    public static readonly string[] NumType1_Names = {
		"Num_Type1_0",
		"Num_Type1_1",
		"Num_Type1_2",
		"Num_Type1_3",
		"Num_Type1_4",
		"Num_Type1_5",
		"Num_Type1_6",
		"Num_Type1_7",
		"Num_Type1_8",
		"Num_Type1_9",
	};
    public static readonly string[] NumType2_Names = {
		"Num_Type2_0",
		"Num_Type2_1",
		"Num_Type2_2",
		"Num_Type2_3",
		"Num_Type2_4",
		"Num_Type2_5",
		"Num_Type2_6",
		"Num_Type2_7",
		"Num_Type2_8",
		"Num_Type2_9",
	};
    public static readonly string[] NumType3_Names = {
		"Num_Type3_0",
		"Num_Type3_1",
		"Num_Type3_2",
		"Num_Type3_3",
		"Num_Type3_4",
		"Num_Type3_5",
		"Num_Type3_6",
		"Num_Type3_7",
		"Num_Type3_8",
		"Num_Type3_9",
	};
    public static readonly string[] NumType4_Names = {
		"Num_Type4_0",
		"Num_Type4_1",
		"Num_Type4_2",
		"Num_Type4_3",
		"Num_Type4_4",
		"Num_Type4_5",
		"Num_Type4_6",
		"Num_Type4_7",
		"Num_Type4_8",
		"Num_Type4_9",
	};
    public static readonly string[] NumType5_Names = {
        "Num_Type5_0",
        "Num_Type5_1",
        "Num_Type5_2",
        "Num_Type5_3",
        "Num_Type5_4",
        "Num_Type5_5",
        "Num_Type5_6",
        "Num_Type5_7",
        "Num_Type5_8",
        "Num_Type5_9",
    };

    /// <summary>
    /// 行為樹節點
    /// </summary>
    public static readonly Type AICmd_CombatBaseClass = typeof(HHAICmd_CombatBase);
    public static readonly Type AICmd_Attack_MeleeClass = typeof(HHAICmd_Attack_Melee);
    public static readonly Type AICmd_Attack_RangeClass = typeof(HHAICmd_Attack_Range);
    public static readonly Type AICmd_MoveToEnemyClass = typeof(HHAICmd_MoveToEnemy);
    public static readonly Type AICmd_MoveToGoalClass = typeof(HHAICmd_MoveToGoal);
    public static readonly Type AICmd_SpecialMoveClass = typeof(HHAICmd_SpecialMove);
    public static readonly Type AICmd_Skill_BaseClass = typeof(HHAICmd_Skill_Base);
    public static readonly Type AICmd_Skill_MeleeAttackClass = typeof(HHAICmd_Skill_MeleeAttack);
    public static readonly Type AICmd_Skill_MeteorShowerClass = typeof(HHAICmd_Skill_MeteorShower);
    public static readonly Type AICmd_Skill_PowerDownClass = typeof(HHAICmd_Skill_PowerDown);
    public static readonly Type AICmd_Skill_PowerUpClass = typeof(HHAICmd_Skill_PowerUp);
    public static readonly Type AICmd_Skill_RangeAttackClass = typeof(HHAICmd_Skill_RangeAttack);
    public static readonly Type AICmd_Skill_SummonClass = typeof(HHAICmd_Skill_Summon);
    public static readonly Type AICmd_Skill_WrathoftheForestClass = typeof(HHAICmd_Skill_WrathoftheForest);
    public static readonly Type AICmd_Skill_RushAttackClass = typeof(HHAICmd_Skill_RushAttack);
    public static readonly Type AICmd_Skill_BombardClass = typeof(HHAICmd_Skill_Bombard);
    public static readonly Type AICmd_Skill_BreathOfDragonClass = typeof(HHAICmd_Skill_BreathOfDragon);
    public static readonly Type AICmd_Skill_FallMoonClass = typeof(HHAICmd_Skill_FallMoon);

    /// <summary>
    /// 狀態類別
    /// </summary>
    public static readonly Type InvDebuff_StunnedClass = typeof(HHInvDebuff_Stunned);
    public static readonly Type Inv_DebuffBaseClass = typeof(HHInv_DebuffBase);

    /// <summary>
    /// 狀態機
    /// </summary>
    public static readonly Type SM_SpellMagicBaseClass = typeof(HSM_SpellMagicBase);
    public static readonly Type SM_SpecialAttackBaseClass = typeof(HSM_SpecialAttackBase);
    public static readonly Type SM_CastPowerupMagicClass = typeof(HSM_CastPowerupMagic);
    public static readonly Type SM_CastPowerDownMagicClass = typeof(HSM_CastPowerDownMagic);
    public static readonly Type SM_SummonClass = typeof(HSM_Summon);
    public static readonly Type SM_WrathoftheForestClass = typeof(HSM_WrathoftheForest);
    public static readonly Type SM_SpecialRushAttackClass = typeof(HSM_SpecialRushAttack);
    public static readonly Type SM_SpecialBombardClass = typeof(HSM_SpecialBombard);
    public static readonly Type SM_SpecialBreathOfDragonClass = typeof(HSM_SpecialBreathOfDragon);

    /// <summary>
    /// 預先配置好的碰撞物件陣列
    /// </summary>
    public static NxActor[] preallocatedActors = new NxActor[15];

    /// <summary>
    /// This buffer is static, so every caller that fills it shares it and overwrites what an
    /// earlier fill left. One fill holds at most five hits.
    /// </summary>
    public static RaycastHit2D[] preallocatedRaycastHit2D = new RaycastHit2D[5];

    /// <summary>
    /// Strips CRLF, LF, CR and the two Unicode separators anywhere in the string, not only at the
    /// end. For example "a\r\nb" plus U+2028 plus "c" becomes "abc". Null or empty input comes back
    /// unchanged.
    /// </summary>
    public static string RemoveLineEndings(this string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        string lineSeparator = ((char)0x2028).ToString();
        string paragraphSeparator = ((char)0x2029).ToString();
        return value.Replace("\r\n", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty).Replace(lineSeparator, string.Empty).Replace(paragraphSeparator, string.Empty);
    }

    /// <summary>
    /// Skips the first three characters (the length of the "IID" prefix that IsItemID checks) and
    /// reads the rest as decimal digits by subtracting '0'. It divides by 10000 and floors the
    /// grade at 1. "IID30005" gives 30005 and grade 3; "IID00042" gives 42 / 10000 = 0, so the
    /// grade is 1.
    /// </summary>
    public static int ItemCodeToGrade(this string valueString)
    {
        int rtn = 0;
        for (int i = 3, length = valueString.Length; i < length; i++)
        {
            rtn = (rtn * 10) + (valueString[i] - '0');
        }
        return Mathf.Max(1, rtn / 10000);
    }

    /// <summary>
    /// Reads the digits after the first three characters the same way ItemCodeToGrade does, but
    /// returns the whole number. "IID30005" gives 30005.
    /// </summary>
    public static int ItemCodeToInteger(this string valueString)
    {
        int rtn = 0;
        for (int i = 3, length = valueString.Length; i < length; i++)
        {
            rtn = (rtn * 10) + (valueString[i] - '0');
        }
        return rtn;
    }



    /// <summary>
    /// 使用預設定義好的 AnimBlending 時間, 若有找到 Stand 及 Move 動作後, 呼叫者才被允許使用
    /// </summary>
    /// <param name="thisSkeletonAnim"></param>
    /// <param name="duration">因為會有兩個 SetAnimBlend, 所以用相同數值來呼叫之</param>
    public static void ApplyDefaultAnimBlendForCharacter(this HHSkeletonAnimation thisSkeletonAnim, float duration)
    {
        Spine.Animation fromAnim = thisSkeletonAnim.GetAnimation("Stand");
        Spine.Animation toAnim = thisSkeletonAnim.GetAnimation("Move");
        if (fromAnim != null && toAnim != null)
        {
            // Blends are set in both directions with one duration, so going Stand to Move and Move
            // back to Stand cross-fade alike. If either animation is missing, nothing is set and
            // no error is raised.
            thisSkeletonAnim.SetAnimBlend(fromAnim, toAnim, duration);
            thisSkeletonAnim.SetAnimBlend(toAnim, fromAnim, duration);
        }
    }

    /// <summary>
    /// 依不同的指派之動作名稱, 來設定動作之間的 Blending 時間
    /// </summary>
    /// <param name="thisSkeletonAnim">當前動作實例</param>
    /// <param name="fromName">來源動作名稱</param>
    /// <param name="toName">目標動作名稱</param>
    /// <param name="duration">Blending 間隔時間</param>
    public static void ApplyDefaultAnimBlendForCharacter(this HHSkeletonAnimation thisSkeletonAnim, string fromName, string toName, float duration)
    {
        // An empty name on either side returns before any animation lookup. A name that is not
        // found skips the blend silently, as in the Stand/Move overload.
        if (string.IsNullOrEmpty(fromName) ||
            string.IsNullOrEmpty(toName))
        {
            return;
        }
        Spine.Animation fromAnim = thisSkeletonAnim.GetAnimation(fromName);
        Spine.Animation toAnim = thisSkeletonAnim.GetAnimation(toName);
        if (fromAnim != null && toAnim != null)
        {
            thisSkeletonAnim.SetAnimBlend(fromAnim, toAnim, duration);
            thisSkeletonAnim.SetAnimBlend(toAnim, fromAnim, duration);
        }
    }

    /// <summary>
    /// 將 Package Path 字串轉換為 Directory path
    /// </summary>
    /// <param name="InPackagePath"></param>
    /// <returns></returns>
    public static string PackagePathToDirectory(string InPackagePath)
    {
        if (string.IsNullOrEmpty(InPackagePath))
        {
            return string.Empty;
        }

        // All segments but the last become directories, each followed by '/'. The last segment,
        // the asset name, is dropped. "A.B.C" gives "A/B/", and a path with no dot gives an empty
        // string.
        string[] FullPathToObject = InPackagePath.Split('.');
        int fullpathlength = FullPathToObject.Length - 1;
        StringBuilder Directory = new StringBuilder(string.Empty);
        for (int i = 0; i < fullpathlength; i++)
        {
            Directory.Append(FullPathToObject[i]);
            Directory.Append("/");
        }
        return Directory.ToString();
    }

    /// <summary>
    /// 將 Package Path 字串轉換為 Directory path
    /// </summary>
    /// <param name="InPackagePath"></param>
    /// <param name="assetObjectName"></param>
    /// <returns></returns>
    public static string PackagePathToDirectory(string InPackagePath, out string assetObjectName)
    {
        if (string.IsNullOrEmpty(InPackagePath))
        {
            assetObjectName = string.Empty;
            return string.Empty;
        }

        // Same split as the one-argument overload, but the last segment is also returned through
        // assetObjectName. "A.B.C" yields directory "A/B/" and name "C". Empty input sets both to
        // empty.
        string[] FullPathToObject = InPackagePath.Split('.');
        int fullpathlength = FullPathToObject.Length - 1;

        // Prefab 名稱
        assetObjectName = FullPathToObject[fullpathlength];

        // Directory 路徑
        StringBuilder Directory = new StringBuilder(string.Empty);
        for (int i = 0; i < fullpathlength; i++)
        {
            Directory.Append(FullPathToObject[i]);
            Directory.Append("/");
        }
        return Directory.ToString();
    }

    /// <summary>
    /// 將點字串分離
    /// 例如 : XDS.CharacterTest.NinjaFootman.HeavyAttack
    /// 將會轉成如下:
    /// XDS/CharacterTest/NinjaFootman/
    /// HeavyAttack
    /// </summary>
    /// <param name="InPackagePath"></param>
    /// <param name="fileExt"></param>
    /// <returns></returns>
    public static string PackagePathToFullPath(string InPackagePath, string fileExt)
    {
        if (string.IsNullOrEmpty(InPackagePath))
        {
            return string.Empty;
        }

        string[] FullPathToObject = InPackagePath.Split('.');
        int fullpathlength = FullPathToObject.Length - 1;
        string strAssetName = FullPathToObject[fullpathlength];
        StringBuilder strAssetPath = new StringBuilder(string.Empty);
        for (int i = 0; i < fullpathlength; i++)
        {
            strAssetPath.Append(FullPathToObject[i]);
            strAssetPath.Append("/");
        }

        // fileExt is always joined after a dot, so an empty extension leaves a trailing dot.
        // "A.B.C" with "prefab" gives "A/B/C.prefab", and with "" it gives "A/B/C.".
        return string.Format("{0}{1}.{2}", strAssetPath.ToString(), strAssetName, fileExt);
    }

    /// <summary>
    /// 檢查是否為特效物件 (資產名稱以 "P_" 開頭則會回傳 true)
    /// </summary>
    /// <param name="assetName"></param>
    /// <returns></returns>
    public static bool IsEmitterAsset(this string assetName)
    {
        string emitterName = string.Empty;
        // The test runs on the name NxHelper.PackagePathToFullPath writes to emitterName, not on
        // the raw path. A path whose directories start with P_ does not count unless that output
        // name does.
        NxHelper.PackagePathToFullPath(assetName, string.Empty, out emitterName);
        return !string.IsNullOrEmpty(emitterName) && emitterName.IndexOf("P_") == 0 ? true : false;
    }

    /// <summary>
    /// 檢查是否為 Spine animation Data asset.
    /// </summary>
    /// <param name="assetName"></param>
    /// <returns></returns>
    public static bool IsSpineAnimationAsset(this string assetName)
    {
        // string.Contains is ordinal and case-sensitive, so only the exact spelling "SkeletonData"
        // anywhere in the name matches.
        return !string.IsNullOrEmpty(assetName) && assetName.Contains("SkeletonData");
    }

    /// <summary>
    /// 嘗試獲得與指定動作綁定的通知事件清單
    /// </summary>
    /// <param name="SpineAnimNotifyCollection"></param>
    /// <param name="animName"></param>
    /// <param name="outAnimNotifyEvents"></param>
    /// <returns></returns>
    public static bool TryGetValue(this FAnimNotifyEventCollection SpineAnimNotifyCollection, string animName, out FAnimNotifyEvent[] outAnimNotifyEvents)
    {
        if (SpineAnimNotifyCollection != null)
        {
            // A null collection object gives false with a null out value. Otherwise the search
            // moves to the array overload.
            return TryGetValue(SpineAnimNotifyCollection.AnimNotifyCollection, animName, out outAnimNotifyEvents);
        }
        outAnimNotifyEvents = null;
        return false;
    }

    /// <summary>
    /// 嘗試獲得與指定動作綁定的通知事件清單
    /// </summary>
    /// <param name="SpineAnimNotifyCollection"></param>
    /// <param name="animName"></param>
    /// <param name="outAnimNotifyEvents"></param>
    /// <returns></returns>
    public static bool TryGetValue(this FAnimNotifyEventCollection.AnimNotifyEventCollection[] SpineAnimNotifyCollection, string animName, out FAnimNotifyEvent[] outAnimNotifyEvents)
    {
        if (SpineAnimNotifyCollection != null && !string.IsNullOrEmpty(animName))
        {
            for (int length = SpineAnimNotifyCollection.Length, i = 0; i < length; i++)
            {
                // The first entry whose animationName equals animName exactly wins, and any later
                // duplicates are never reached. A null array or empty animName falls through to
                // false with a null out value.
                if (SpineAnimNotifyCollection[i].animationName == animName)
                {
                    outAnimNotifyEvents = SpineAnimNotifyCollection[i].AnimNotifyEvents;
                    return true;
                }
            }
        }
        outAnimNotifyEvents = null;
        return false;
    }


    /// <summary>
    /// 將使用逗號分割之字串, 轉換為 EWeaponFireType 陣列
    /// </summary>
    /// <param name="WeaponFireTypesArray"></param>
    /// <returns></returns>
    public static NxWeapon.EWeaponFireType[] ToEWeaponFireTypes(this string WeaponFireTypesArray)
    {
        if (string.IsNullOrEmpty(WeaponFireTypesArray))
        {
            return null;
        }

        string[] toks = WeaponFireTypesArray.Split(',');
        int vecNum = toks.Length;
        NxWeapon.EWeaponFireType[] rtnValues = new NxWeapon.EWeaponFireType[vecNum];
        for (int i = 0; i < vecNum; i++)
        {
            // A token int.Parse rejects throws out of this method, unlike ToIntArray, which logs
            // and continues. Code 0 maps to ST_AIAutoFire, and any other n maps to enum value n -
            // 1. "0,1,3" gives [ST_AIAutoFire, (EWeaponFireType)0, (EWeaponFireType)2].
            int val = int.Parse(toks[i]);
            if (val == 0)
            {
                rtnValues[i] = NxWeapon.EWeaponFireType.ST_AIAutoFire;    // Fire_NPC!!!
            }
            else
            {
                rtnValues[i] = (NxWeapon.EWeaponFireType)(val - 1);
            }
        }
        return rtnValues;
    }


    /// <summary>
    /// 將指定的字串, 轉成字串陣列
    /// </summary>
    /// <param name="RawValue"></param>
    /// <returns></returns>
    public static string[] ToStringArray(this string RawValue)
    {
        return ToStringArray(RawValue, ',');
    }

    /// <summary>
    /// Returns null for null or empty input. Otherwise it returns string.Split's result, so "a,,b"
    /// keeps an empty middle entry.
    /// </summary>
    public static string[] ToStringArray(this string RawValue, params char[] separator)
    {
        if (string.IsNullOrEmpty(RawValue))
        {
            return null;
        }
        return RawValue.Split(separator);
    }

    /// <summary>
    /// 將指定的字串, 轉成 2D 字串陣列
    /// </summary>
    /// <param name="RawValue"></param>
    /// <returns></returns>
    public static string[][] ToString2DArray(this string RawValue, char separator1D, char separator2D)
    {
        if (string.IsNullOrEmpty(RawValue))
        {
            return null;
        }
        string[] toks1 = RawValue.Split(separator1D);
        int vecNum1D = toks1.Length;
        string[][] rtnValues = new string[vecNum1D][];
        for (int i = 0; i < vecNum1D; i++)
        {
            // Each row goes through ToStringArray, so an empty row comes back as null, not an
            // empty array. "a:b;;c" split on ';' then ':' gives [["a","b"], null, ["c"]].
            rtnValues[i] = ToStringArray(toks1[i], separator2D);
        }
        return rtnValues;
    }

    /// <summary>
    /// 將指定的字串, 轉成整數陣列
    /// </summary>
    /// <param name="RawValue"></param>
    /// <returns></returns>
    public static int[] ToIntArray(this string RawValue)
    {
        if (string.IsNullOrEmpty(RawValue))
        {
            return null;
        }
        string[] toks = RawValue.Split(',');
        int vecNum = toks.Length;
        int[] rtnValues = new int[vecNum];
        for (int i = 0; i < vecNum; i++)
        {
            try
            {
                // A token that fails to parse is logged and left at 0, and the loop goes on.
                // "1,x,3" gives [1, 0, 3] plus one logged exception.
                rtnValues[i] = int.Parse(toks[i]);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        return rtnValues;
    }

    /// <summary>
    /// 將指定的字串, 轉成整數陣列
    /// </summary>
    /// <param name="RawValue"></param>
    /// <returns></returns>
    public static long[] ToInt64Array(this string RawValue)
    {
        if (string.IsNullOrEmpty(RawValue))
        {
            return null;
        }
        string[] toks = RawValue.Split(',');
        int vecNum = toks.Length;
        long[] rtnValues = new long[vecNum];
        for (int i = 0; i < vecNum; i++)
        {
            try
            {
                // As in ToIntArray, a bad token is logged and its slot stays 0L, so the array
                // length always equals the token count.
                rtnValues[i] = long.Parse(toks[i]);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        return rtnValues;
    }

    /// <summary>
    /// 將指定的字串, 轉成浮點數陣列
    /// </summary>
    /// <param name="RawValue"></param>
    /// <returns></returns>
    public static float[] ToFloatArray(this string RawValue)
    {
        if (string.IsNullOrEmpty(RawValue))
        {
            return null;
        }
        string[] toks = RawValue.Split(',');
        int vecNum = toks.Length;
        float[] rtnValues = new float[vecNum];
        for (int i = 0; i < vecNum; i++)
        {
            try
            {
                // Parses as double and narrows to float. A bad token is logged and stays 0.
                rtnValues[i] = (float)double.Parse(toks[i]);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        return rtnValues;
    }

    public static SkillAnimNotifyEvent[] ToSkillEventArray(this string RawValue)
    {
        if (string.IsNullOrEmpty(RawValue))
        {
            return null;
        }

        // First, split by animation
        string[] toks = RawValue.Split(',');
        int vecNum = toks.Length;
        SkillAnimNotifyEvent[] rtnValues = new SkillAnimNotifyEvent[vecNum];
        for (int i = 0; i < vecNum; i++)
        {
            // Each comma token is "time" or "time;duration". A missing duration becomes 0. If
            // parsing fails, the event keeps the values it had when constructed. Every token still
            // yields an event object.
            string[] subtoks = toks[i].Split(';');

            rtnValues[i] = new SkillAnimNotifyEvent();
            try
            {
                rtnValues[i].Time = (float)double.Parse(subtoks[0]);
                if (subtoks.Length > 1)
                {
                    rtnValues[i].Duration = (float)double.Parse(subtoks[1]);
                }
                else
                {
                    rtnValues[i].Duration = 0.0f;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Sort
        Array.Sort(rtnValues, (SkillAnimNotifyEvent animNotify1, SkillAnimNotifyEvent animNotify2) =>
        {
            return animNotify1.Time.CompareTo(animNotify2.Time);
        });

        return rtnValues;
    }


    public static WeaponFiringAnimNotifyEvent[][] ToWeaponFiringEventArray(this string RawValue)
    {
        if (string.IsNullOrEmpty(RawValue))
        {
            return null;
        }
        // First, split by firing event group
        string[] toks = RawValue.Split(';');
        int vecNum = toks.Length;
        WeaponFiringAnimNotifyEvent[][] rtnValues = new WeaponFiringAnimNotifyEvent[vecNum][];
        for (int i = 0; i < vecNum; i++)
        {
            rtnValues[i] = ToWeaponAnimNotifyArray(toks[i]);
        }

        return rtnValues;
    }

    /// <summary>
    /// 將指定的字串, 轉成 WeaponEvent 陣列
    /// </summary>
    /// <param name="RawValue"></param>
    /// <returns></returns>
    private static WeaponFiringAnimNotifyEvent[] ToWeaponAnimNotifyArray(this string RawValue)
    {
        if (string.IsNullOrEmpty(RawValue))
        {
            return null;
        }

        // First, split by animation
        string[] toks = RawValue.Split(',');
        int vecNum = toks.Length;
        WeaponFiringAnimNotifyEvent[] rtnValues = new WeaponFiringAnimNotifyEvent[vecNum];
        for (int i = 0; i < vecNum; i++)
        {
            // Here '|' separates time from duration, because ';' is taken by the group split in
            // ToWeaponFiringEventArray. Parse failures are logged, and each group is sorted by
            // Time like the skill events.
            string[] subtoks = toks[i].Split('|');
            rtnValues[i] = new WeaponFiringAnimNotifyEvent();
            try
            {
                rtnValues[i].Time = (float)double.Parse(subtoks[0]);
                if (subtoks.Length > 1)
                {
                    rtnValues[i].Duration = (float)double.Parse(subtoks[1]);
                }
                else
                {
                    rtnValues[i].Duration = 0.0f;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Sort
        Array.Sort(rtnValues, (WeaponFiringAnimNotifyEvent animNotify1, WeaponFiringAnimNotifyEvent animNotify2) =>
        {
            return animNotify1.Time.CompareTo(animNotify2.Time);
        });

        return rtnValues;
    }

    /// <summary>
    /// 二次緩動函式, 先慢後快
    /// </summary>
    /// <param name="start"></param>
    /// <param name="distance"></param>
    /// <param name="elapsedTime"></param>
    /// <param name="duration"></param>
    /// <returns></returns>
    public static float EaseInQuad(float start, float distance, float elapsedTime, float duration)
    {
        // Time is normalized to 0..1 and clamped at 1 once elapsed passes duration, so the result
        // stops at start + distance. With start 0, distance 10, elapsed 0.5 and duration 1, t =
        // 0.5 gives 2.5.
        elapsedTime = elapsedTime > duration ? 1.0f : elapsedTime / duration;
        return distance * elapsedTime * elapsedTime + start;
    }

    /// <summary>
    /// 二次緩動函式, 先快後慢
    /// </summary>
    /// <param name="start"></param>
    /// <param name="distance"></param>
    /// <param name="elapsedTime"></param>
    /// <param name="duration"></param>
    /// <returns></returns>
    public static float EaseOutQuad(float start, float distance, float elapsedTime, float duration)
    {
        elapsedTime = elapsedTime > duration ? 1.0f : elapsedTime / duration;
        // Uses the same normalization as EaseInQuad. With start 0, distance 10 and t = 0.5, the
        // result is -10 * 0.5 * (0.5 - 2) = 7.5, ahead of the linear 5.
        return -distance * elapsedTime * (elapsedTime - 2) + start;
    }

    /// <summary>
    /// 二次緩動函式, 先慢而後快而後慢
    /// </summary>
    /// <param name="start"></param>
    /// <param name="distance"></param>
    /// <param name="elapsedTime"></param>
    /// <param name="duration"></param>
    /// <returns></returns>
    public static float EaseInOutQuad(float start, float distance, float elapsedTime, float duration)
    {
        // Time is measured in half-durations from 0 to 2, and 2 is used once elapsed passes
        // duration. The first half rises as t squared; the second half mirrors it after shifting t
        // down by 1. With distance 10 and duration 1, elapsed 0.25 gives 1.25 and elapsed 0.75
        // gives 8.75.
        elapsedTime = elapsedTime > duration ? 2.0f : elapsedTime / (duration / 2);
        if (elapsedTime < 1.0f) return distance / 2 * elapsedTime * elapsedTime + start;
        elapsedTime--;
        return -distance / 2 * (elapsedTime * (elapsedTime - 2) - 1) + start;
    }

    /// <summary>
    /// 將 Vector3 轉換為 2D 平面的距離平方
    /// </summary>
    /// <param name="V1"></param>
    /// <param name="V2"></param>
    /// <returns></returns>
    public static float SizeSquared2D(this Vector3 V1, Vector2 V2)
    {
        // Pairs the Vector3's x and z with the Vector2's x and y, treating the Vector2 as a point
        // on the XZ plane. V1 = (3, any, 4) against (0, 0) gives 25.
        return (V1.x - V2.x).Squared() + (V1.z - V2.y).Squared();
    }

    /// <summary>
    /// 檢查指定的線條與圓形物件, 是否存在交接
    /// </summary>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    /// <param name="circleCenter"></param>
    /// <param name="radius"></param>
    /// <returns></returns>
    public static bool IntersectLineCircle2D(Vector2 p1, Vector2 p2, Vector2 circleCenter, float radius)
    {
        // Solves |p1 + t(p2 - p1) - center|^2 = radius^2 for t. The result is true only if a
        // crossing of the circle's edge lies on the segment (0 <= t <= 1). A segment wholly inside
        // the circle has both roots outside that range and returns false.
        Vector2 segmentVector = p2 - p1;
        Vector2 diff = p1 - circleCenter;
        float a = Vector2.Dot(segmentVector, segmentVector);
        float b = 2 * Vector2.Dot(diff, segmentVector);
        float c = Vector2.Dot(diff, diff) - radius * radius;

        // A negative discriminant means the infinite line misses the circle. For p1 = (-2,0), p2 =
        // (2,0), a unit circle at the origin: a = 16, b = -16, c = 3, discriminant 64, t1 = 0.25
        // and t2 = 0.75, so the result is true.
        float determin = b * b - 4 * a * c;

        if (determin >= 0)
        {
            determin = Mathf.Sqrt(determin);
            float t1 = (-b - determin) / (2 * a);
            float t2 = (-b + determin) / (2 * a);
            if (t1 >= 0 && t1 <= 1)
            {
                return true;
            }
            if (t2 >= 0 && t2 <= 1)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 檢查指定的線條與圓形物件, 是否存在交接
    /// </summary>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    /// <param name="circleCenter"></param>
    /// <param name="radius"></param>
    /// <returns></returns>
    public static bool IntersectLineCircle(Vector3 p1, Vector3 p2, Vector3 circleCenter, float radius)
    {
        // Same quadratic as IntersectLineCircle2D, but the dot products come from Dot2D on the
        // Vector3 offsets. Only the components Dot2D uses take part in the test.
        Vector3 segment = p2 - p1;
        Vector3 diff = p1 - circleCenter;
        float a = segment.Dot2D(segment);
        float b = 2 * diff.Dot2D(segment);
        float c = diff.Dot2D(diff) - radius * radius;

        float determin = b * b - 4 * a * c;

        if (determin >= 0)
        {
            determin = Mathf.Sqrt(determin);
            float t1 = (-b - determin) / (2 * a);
            float t2 = (-b + determin) / (2 * a);
            if (t1 >= 0 && t1 <= 1)
            {
                return true;
            }
            if (t2 >= 0 && t2 <= 1)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// A single cache serves both regex getters, keyed by the prefix string. A socket prefix and an
    /// animation prefix with the same text get the same Regex object.
    /// </summary>
    private static Dictionary<string, Regex> cachedSpineNameRegex = new Dictionary<string, Regex>();

    /// <summary>
    /// 從 Regular expression 物件池中, 獲得與指定名稱相同的 Regex 實例
    /// </summary>
    /// <param name="prefix"></param>
    /// <returns></returns>
    public static Regex GetSocketNameByPrefixRegex(string prefix)
    {
        Regex toReturn = null;

        if (!cachedSpineNameRegex.TryGetValue(prefix, out toReturn))
        {
            // The prefix goes into the pattern unescaped, so regex metacharacters in it act as
            // regex syntax. The pattern has no end anchor and the digits are optional, so "Hand"
            // matches "Hand", "Hand12" and "HandLeft". A null prefix throws from the dictionary
            // lookup.
            toReturn = new Regex(string.Format("^{0}\\d*", prefix), RegexOptions.Compiled);
            cachedSpineNameRegex.Add(prefix, toReturn);
        }
        return toReturn;
    }

    /// <summary>
    /// 從 Regular expression 物件池中, 獲得與指定名稱相同的 Regex 實例
    /// </summary>
    /// <param name="prefix"></param>
    /// <returns></returns>
    public static Regex GetAnimationNameByPrefixRegex(string prefix)
    {
        Regex toReturn = null;

        if (!cachedSpineNameRegex.TryGetValue(prefix, out toReturn))
        {
            // Same pattern and shared cache as GetSocketNameByPrefixRegex. Whichever getter sees a
            // prefix first creates its Regex, and the other reuses it.
            toReturn = new Regex(string.Format("^{0}\\d*", prefix), RegexOptions.Compiled);
            cachedSpineNameRegex.Add(prefix, toReturn);
        }
        return toReturn;
    }

    /// <summary>
    /// 從 4x4 矩陣, 轉換為四元數旋轉
    /// </summary>
    /// <param name="mat"></param>
    /// <returns></returns>
    public static Quaternion Rotation(this Matrix4x4 mat)
    {
        // Column 2 of the matrix is used as the forward axis and column 1 as up, each narrowed
        // from Vector4 by dropping w. A zero forward column returns identity rather than calling
        // LookRotation with no direction.
        Vector3 forward = mat.GetColumn(2);
        if (forward.IsZero())
        {
            return Quaternion.identity;
        }
        return Quaternion.LookRotation(forward, mat.GetColumn(1));
    }



    /// <summary>
    /// 取得遊戲裝置資訊
    /// </summary>
    /// <returns></returns>
    public static CYRATIA.Unity.Client.HHProtocol.DeviceInfoData GetDeviceInfo()
    {
        // The SystemInfo fields are filled on every platform. The phone and build fields come only
        // from AndroidDeviceInfo. If that call fails, they keep whatever the new record held.
        CYRATIA.Unity.Client.HHProtocol.DeviceInfoData DeviceInfoData = new CYRATIA.Unity.Client.HHProtocol.DeviceInfoData();

        // ------------ SystemInfo -------------
        DeviceInfoData.DeviceUID = SystemInfo.deviceUniqueIdentifier;
        DeviceInfoData.DeviceModel = SystemInfo.deviceModel;
        DeviceInfoData.GraphicsDeviceName = SystemInfo.graphicsDeviceName;
        DeviceInfoData.GraphicsDeviceVersion = SystemInfo.graphicsDeviceVersion;
        DeviceInfoData.GraphicsMemorySize = SystemInfo.graphicsMemorySize;
        DeviceInfoData.GraphicsShaderLevel = SystemInfo.graphicsShaderLevel;
        DeviceInfoData.SystemMemorySize = SystemInfo.systemMemorySize;
        DeviceInfoData.OperatingSystem = SystemInfo.operatingSystem;
        DeviceInfoData.ProcessorType = SystemInfo.processorType;
        DeviceInfoData.PlatformType = 0x40;

        // The record is passed by ref, so AndroidDeviceInfo writes into this same instance before
        // it is returned.
        AndroidDeviceInfo(ref DeviceInfoData);

        return DeviceInfoData;

    }


    /// <summary>
    /// 使用 Java API: TelephonyManager 來取得行動裝置資訊
    /// 
    /// 需要額外增添的 Android Manifest
    /// <uses-permission android:name="android.permission.READ_PHONE_STATE"/>
    /// 
    /// 若要正確取得情報, 目標需要是實機 !!!
    /// </summary>
    private static void AndroidDeviceInfo(ref CYRATIA.Unity.Client.HHProtocol.DeviceInfoData DeviceInfoData)
    {
        try
        {
            // The phone service comes from the current Unity activity through
            // getSystemService("phone"). Its calls fill carrier, SIM serial, device id and
            // subscriber id in that order.
            AndroidJavaObject telephonyManager = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call<AndroidJavaObject>("getSystemService", "phone");
            DeviceInfoData.Carrier = telephonyManager.Call<String>("getNetworkOperatorName");
            DeviceInfoData.SimSN = telephonyManager.Call<String>("getSimSerialNumber");
            DeviceInfoData.IMEI = telephonyManager.Call<String>("getDeviceId");
            DeviceInfoData.IMSI = telephonyManager.Call<String>("getSubscriberId");

            AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
            AndroidJavaClass androidSecureClass = new AndroidJavaClass("android.provider.Settings$Secure");
            // android_id is read through Settings.Secure.getString with the activity's content
            // resolver.
            DeviceInfoData.DeviceID = androidSecureClass.CallStatic<String>("getString", contentResolver, "android_id");

            AndroidJavaObject buildClass = new AndroidJavaObject("android.os.Build");
            DeviceInfoData.DeviceSN = buildClass.GetStatic<string>("SERIAL");

            DeviceInfoData.Brand = buildClass.GetStatic<string>("BRAND");

            AndroidJavaClass buildVersionClass = new AndroidJavaClass("android.os.Build$VERSION");
            // Build.VERSION.SDK_INT is the last field read. Any exception before it ends the
            // method at that point, so fields set earlier stay filled and all later ones are left
            // as they were.
            DeviceInfoData.BuildVerSDK = buildVersionClass.GetStatic<int>("SDK_INT");
        }
        catch (Exception)
        {
        }
    }

    private static void iOSDeviceInfo(ref CYRATIA.Unity.Client.HHProtocol.DeviceInfoData DeviceInfoData)
    {
    }
}
}
