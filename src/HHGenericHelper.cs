using UnityEngine;
using System;
using System.Collections.Generic;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;

using System.Text.RegularExpressions;       // for Regex
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart;


namespace Telnolor.HiddenHeart
{
/// <summary>
/// 專案輔助方法
/// </summary>
public static class HHGenericHelper
{
    /// <summary>
    /// 查詢 SpecialMove 清單必須持久存在, 因為 Struct 結構只能當作參數, 無法直接當物件初始化
    /// </summary>
    /// <param name="thisSMArchetype"></param>
    /// <param name="SM"></param>
    /// <returns></returns>
    public static Type Find(this List<HHGamePawn.SpecialMoveStruct> thisSMArchetype, HHGamePawn.ESpecialMove SM)
    {
        // Returns the class of the first entry whose SpecialMove matches, or null if none does. A
        // null list throws.
        for (int count = thisSMArchetype.Count, i = 0; i < count; i++)
        {
            if (thisSMArchetype[i].SpecialMove == SM)
            {
                return thisSMArchetype[i].SpecialMoveClasstype;
            }
        }
        return null;
    }

    /// <summary>
    /// 查詢 SpecialMove 清單必須持久存在, 因為 Struct 結構只能當作參數, 無法直接當物件初始化
    /// </summary>
    /// <param name="thisSMArchetype"></param>
    /// <param name="SM"></param>
    /// <returns></returns>
    public static Type Find(this HHGamePawn.SpecialMoveStruct[] thisSMArchetype, HHGamePawn.ESpecialMove SM)
    {
        // Array form of the same first-match lookup. It returns null when nothing matches.
        for (int length = thisSMArchetype.Length, i = 0; i < length; i++)
        {
            if (thisSMArchetype[i].SpecialMove == SM)
            {
                return thisSMArchetype[i].SpecialMoveClasstype;
            }
        }
        return null;
    }

    /// <summary>
    /// 查詢指定的特殊移動的索引值
    /// </summary>
    /// <param name="thisSMArchetype"></param>
    /// <param name="SM"></param>
    /// <returns></returns>
    public static int FindIndex(this HHGamePawn.SpecialMoveStruct[] thisSMArchetype, HHGamePawn.ESpecialMove SM)
    {
        // Returns the index of the first match, or -1 if none. Callers must check for -1 before
        // indexing.
        for (int length = thisSMArchetype.Length, i = 0; i < length; i++)
        {
            if (thisSMArchetype[i].SpecialMove == SM)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// 查詢指定的特殊移動的索引值
    /// </summary>
    /// <param name="thisSMArchetype"></param>
    /// <param name="SM"></param>
    /// <returns></returns>
    public static int FindIndex(this List<HHGamePawn.SpecialMoveStruct> thisSMArchetype, HHGamePawn.ESpecialMove SM)
    {
        // List form of the same lookup, with -1 when nothing matches.
        for (int count = thisSMArchetype.Count, i = 0; i < count; i++)
        {
            if (thisSMArchetype[i].SpecialMove == SM)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// 檢查指定字串, 是不是表示為 Item ID 名稱
    /// </summary>
    /// <param name="InItemID"></param>
    /// <returns></returns>
    public static bool IsItemID(this string InItemID)
    {
        // True only when the string starts with "IID", and the check is case-sensitive.
        return (!string.IsNullOrEmpty(InItemID) && 0 == InItemID.IndexOf ("IID")) ? true : false;
    }

    /// <summary>
    /// 建立定時計時器
    /// </summary>
    /// <param name="timedInventoryArchetype"></param>
    /// <param name="Instigator"></param>
    /// <returns></returns>
    public static HHTimedInventory CreateTimedInventory(HHSkillInventory.TimedInventoryArchetype timedInventoryArchetype, NxGamePawn Instigator)
    {
        // A null archetype, class type or instigator gives null without creating anything.
        if (timedInventoryArchetype == null ||
            timedInventoryArchetype.classType == null ||
            null == Instigator)
        {
            return null;
        }

        // If the created object is not an HHTimedInventory, the "as" cast gives null and the
        // archetype is not attached.
        HHTimedInventory newTimedInventory = KActor.CreateInstance(timedInventoryArchetype.classType, Instigator) as HHTimedInventory;
        if (newTimedInventory != null)
        {
            newTimedInventory.thisTimedInventoryArchetype = timedInventoryArchetype;
        }
        return newTimedInventory;
    }

    /// <summary>
    /// 建立定時計時器
    /// </summary>
    /// <param name="passiveInventoryArchetype"></param>
    /// <param name="Instigator"></param>
    /// <returns></returns>
    public static HHPassiveInventory CreatePassiveInventory(HHSkillInventory.PassiveInventoryArchetype passiveInventoryArchetype, NxGamePawn Instigator)
    {
        if (passiveInventoryArchetype == null ||
            passiveInventoryArchetype.classType == null ||
            null == Instigator)
        {
            return null;
        }

        // Same rule as CreateTimedInventory. A class that is not an HHPassiveInventory gives null.
        HHPassiveInventory newTimedInventory = KActor.CreateInstance(passiveInventoryArchetype.classType, Instigator) as HHPassiveInventory;
        if (newTimedInventory != null)
        {
            newTimedInventory.thisTimedInventoryArchetype = passiveInventoryArchetype;
        }
        return newTimedInventory;
    }

    /// <summary>
    /// 檢查指定的三維物件, 是否在距離內 (XZ plane)
    /// </summary>
    /// <param name="v"></param>
    /// <param name="other"></param>
    /// <param name="distance"></param>
    /// <returns></returns>
    public static bool WithinDistance(this Vector3 v, Vector3 other, float distance)
    {
        // Compares squared lengths to avoid a square root. A negative distance squares to a
        // positive value and still allows matches.
        return (v - other).SizeSquared2D() <= distance * distance;
    }

    /// <summary>
    /// 檢查指定的三維物件, 是否在距離內
    /// </summary>
    /// <param name="thisActor"></param>
    /// <param name="other"></param>
    /// <param name="distance"></param>
    /// <returns></returns>
    public static bool WithinDistance(this NxActor thisActor, NxActor other, float distance)
    {
        // A missing other actor or a non-positive distance always counts as out of range.
        if (other == null || distance <= 0.0f)
        {
            return false;
        }

        // For performance issue, we simplified everything! X & Z
        distance += other.GetCollisionRadius();
        if ((thisActor.Location - other.Location).SizeSquared2D() <= distance * distance)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 檢查指定的三維物件, 是否在距離內
    /// </summary>
    /// <param name="thisActor"></param>
    /// <param name="other"></param>
    public static bool WithinDistance(this NxActor thisActor, NxActor other, float horzDistance, float vertDistance)
    {
        // Only the horizontal distance must be positive. A negative vertDistance makes every
        // vertical check fail.
        if (other == null || horzDistance <= 0.0f)
        {
            return false;
        }

        // For performance issue, we simplified everything! X & Z
        if ((thisActor.Location - other.Location).SizeSquared2D() > horzDistance * horzDistance)
        {
            return false;
        }

        // ... and also Y
        if (Mathf.Abs(thisActor.Location.y - other.Location.y) > vertDistance)
        {
            return false;
        }
        return true;
    }


    /// <summary>
    /// 計算與指定的 Collider 物件之間的距離平方 (XZ plane)
    /// </summary>
    /// <param name="thisActor"></param>
    /// <param name="other"></param>
    public static float SqrDistance(this NxActor thisActor, Collider2D other)
    {
        // Uses the collider's GameObject position, not the collider bounds, so the collider's size
        // is ignored.
        return (thisActor.Location - other.gameObject.transform.position).SizeSquared2D();
    }


    /// <summary>
    /// 判斷指定事件是否發生於 垂直攻擊距離內
    /// </summary>
    /// <param name="Instigator"></param>
    public static bool WithinVerticalMeleeAttackRange(this NxActor Instigator, NxActor Other)
    {
        if (Instigator == null || Other == null)
        {
            return false;
        }
        // This compares the z coordinates against HHTeamGame.WithinVerticalMeleeAttackRange, and
        // either actor being null gives false.
        return Mathf.Abs(Instigator.Location.z - Other.Location.z) <= HHTeamGame.WithinVerticalMeleeAttackRange;
    }
}
}
