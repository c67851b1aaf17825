/*
 * Extension methods that look up, copy and convert the client's game records: characters,
 * expedition slots, squad members, inventory, shop entries, crests and stages. They also cover
 * NGUI event delegates, a text marker pass and the JSON form of navigation polygons. The lookups
 * scan a list in order and return the first match or null. Each Set overload copies fields in
 * place and returns the same target so calls can chain. Convert and ConvertAll build
 * ClientExpeditionInfo lists by joining those lookups with Set. The only outside state read is the
 * player's selected-language setting in ReplacePPWord.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Telnolor.HiddenHeart.Networks;

using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.PolyNav2D;
using CYRATIA.Managed.Text;

namespace Telnolor.HiddenHeart
{
    #region Static Method
    public static partial class HHExtension
    {
        #region Contained

        /// <summary>
        /// Scans the popup's item objects in order and returns the first whose name, parsed by
        /// ToInt64Ex, equals the given index. Returns null when nothing matches or the list is
        /// empty. The list must not be null, because Count is read without a check.
        /// </summary>
        public static HHEquipCrestPopup.ItemObject FindByOwnedCrestItemInfo(this List<HHEquipCrestPopup.ItemObject> thisList, long OwnedCrestItemInfoIdx)
        {
            HHEquipCrestPopup.ItemObject crestInfo = null;
            // The count is read once before the loop, so the list must not shrink while the scan
            // runs or the index goes out of range.
            for (int i = 0, j = thisList.Count; i < j; i++)
            {
                if (thisList[i].name.ToInt64Ex() == OwnedCrestItemInfoIdx)
                {
                    crestInfo = thisList[i];
                    break;
                }
            }
            return crestInfo;
        }

        /// <summary>
        /// Returns the first stage entry whose StageSeq equals the argument, or null. If several
        /// entries share a StageSeq, only the earliest is returned.
        /// </summary>
        public static cgt_StageInfo FindStageSeq(this List<cgt_StageInfo> thisList, int StageSeq)
        {
            cgt_StageInfo stageInfo = null;
            for (int i = 0, j = thisList.Count; i < j; i++)
            {
                if (thisList[i].StageSeq == StageSeq)
                {
                    stageInfo = thisList[i];
                    break;
                }
            }
            return stageInfo;
        }

        /// <summary>
        /// Finds the first inventory item whose ItemCode equals the argument. String == compares
        /// ordinally, so codes that differ only in case do not match. Returns null when there is no
        /// match.
        /// </summary>
        public static OwnedInventoryItemInfo FindItem(this List<OwnedInventoryItemInfo> thisList, string ItemCode)
        {
            OwnedInventoryItemInfo rlt = null;
            for (int i = 0, j = thisList.Count; i < j; i++)
            {
                if (thisList[i].ItemCode == ItemCode)
                {
                    rlt = thisList[i];
                    break;
                }
            }
            return rlt;
        }

        /// <summary>
        /// Same first-match search as the ItemObject overload, but it compares the stored
        /// OwnedCrestItemInfoIdx field directly and returns from inside the loop instead of through
        /// a local.
        /// </summary>
        public static HHCrestItemInfo FindByOwnedCrestItemInfo(this List<HHCrestItemInfo> thisList, long OwnedCrestItemInfoIdx)
        {
            for (int i = 0, j = thisList.Count; i < j; i++)
            {
                if (thisList[i].OwnedCrestItemInfoIdx == OwnedCrestItemInfoIdx)
                {
                    return thisList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first shape-change item whose ItemCode matches exactly by ordinal
        /// comparison, or null when none does.
        /// </summary>
        public static OwnedShapeChangeItem FindByItemCode(this List<OwnedShapeChangeItem> thisList, string ItemCode)
        {
            OwnedShapeChangeItem rlt = null;
            for (int i = 0, j = thisList.Count; i < j; i++)
            {
                if (thisList[i].ItemCode == ItemCode)
                {
                    rlt = thisList[i];
                    break;
                }
            }
            return rlt;
        }


        /// <summary>
        /// Returns the first form-change slot whose SlotIdx matches, or null. Duplicate slot
        /// indices resolve to the earliest entry in the list.
        /// </summary>
        public static CrestFormChangeSlotInfo FindBySlotIdx(this List<CrestFormChangeSlotInfo> thisList, int SlotIdx)
        {
            CrestFormChangeSlotInfo rlt = null;
            for (int i = 0, j = thisList.Count; i < j; i++)
            {
                if (thisList[i].SlotIdx == SlotIdx)
                {
                    rlt = thisList[i];
                    break;
                }
            }
            return rlt;
        }


        /// <summary>
        /// Builds a new cgt_CharacterInfo and assigns each listed field from the source. Any field
        /// left out of this initializer keeps its default value in the copy. The source must not be
        /// null, since every field is read from it.
        /// </summary>
        public static cgt_CharacterInfo Clone(this cgt_CharacterInfo thisCharacterInfo)
        {

            return new cgt_CharacterInfo
            {
                CID = thisCharacterInfo.CID,
                Type = thisCharacterInfo.Type,
                Category = thisCharacterInfo.Category,
                Class = thisCharacterInfo.Class,
                WeaponType = thisCharacterInfo.WeaponType,
                Grade = thisCharacterInfo.Grade,
                CharCode = thisCharacterInfo.CharCode,
                Name = thisCharacterInfo.Name,
                NameEng = thisCharacterInfo.NameEng,
                IconImg = thisCharacterInfo.IconImg,
                Level = thisCharacterInfo.Level,
                MSTAT = thisCharacterInfo.MSTAT,
                HP = thisCharacterInfo.HP,
                AddHP = thisCharacterInfo.AddHP,
                STR = thisCharacterInfo.STR,
                DEX = thisCharacterInfo.DEX,
                WIS = thisCharacterInfo.WIS,
                AGI = thisCharacterInfo.AGI,
                ASPD = thisCharacterInfo.ASPD,
                CRI = thisCharacterInfo.CRI,
                CDMG = thisCharacterInfo.CDMG,
                PDEF = thisCharacterInfo.PDEF,
                MDEF = thisCharacterInfo.MDEF,
                RESI = thisCharacterInfo.RESI,
                MSPD = thisCharacterInfo.MSPD,
                RR = thisCharacterInfo.RR,
                MR = thisCharacterInfo.MR,
                APS = thisCharacterInfo.APS,
                STAT_ATK = thisCharacterInfo.STAT_ATK,
                ATK = thisCharacterInfo.ATK,
                AddATK = thisCharacterInfo.AddATK,
                SellPrice = thisCharacterInfo.SellPrice,
                Description = thisCharacterInfo.Description,

            };
        }

        #endregion

        #region Factories
        /// <summary>
        /// Copies identity, stat and current-health fields from a squad member into the replication
        /// info and returns the same instance, so the call can be chained. Neither argument is
        /// null-checked.
        /// </summary>
        public static HHPlayerReplicationInfo Set(this HHPlayerReplicationInfo thisPRI, Networks.SquadMemberInfo Squad)
        {
            thisPRI.UserUID = Squad.UserUID;
            thisPRI.PlayerID = Squad.PlayerID;
            thisPRI.CID = Squad.CID;
            thisPRI.Grade = Squad.Grade;
            thisPRI.SlotIndex = Squad.SlotIndex;

            thisPRI.PlayerLevel = Squad.PlayerLevel;
            thisPRI.HealthPoint = Squad.HealthPoint;
            thisPRI.AttackPower = Squad.AttackPower;
            thisPRI.PhysicsDefensePower = Squad.PhysicsDefensePower;
            thisPRI.MagicDefensePower = Squad.MagicDefensePower;
            thisPRI.CriticalChanceRate = Squad.CriticalChanceRate;
            thisPRI.CriticalDamageMultiplier = Squad.CriticalDamageMultiplier;
            thisPRI.EvasionRate = Squad.EvasionRate;
            thisPRI.AbsorbHealthRate = Squad.AbsorbHealthRate;
            thisPRI.HealthRecoveryRatePerSec = Squad.HealthRecoveryRatePerSec;

            thisPRI.Health = Squad.Health;

            return thisPRI;
        }

        /// <summary>
        /// Overwrites every field listed here on the target with the source's value and returns the
        /// target for chaining. The target object's identity is kept; only its contents change.
        /// </summary>
        public static OwnedCharInfo Set(this OwnedCharInfo thisOwnedCharInfo, OwnedCharInfo Data)
        {
            thisOwnedCharInfo.OwnedCharInfoIdx = Data.OwnedCharInfoIdx;
            thisOwnedCharInfo.CID = Data.CID;
            thisOwnedCharInfo.Class = Data.Class;
            thisOwnedCharInfo.Grade = Data.Grade;
            thisOwnedCharInfo.Level = Data.Level;
            thisOwnedCharInfo.EXP = Data.EXP;
            thisOwnedCharInfo.HP = Data.HP;
            thisOwnedCharInfo.STR = Data.STR;
            thisOwnedCharInfo.DEX = Data.DEX;
            thisOwnedCharInfo.WIS = Data.WIS;
            thisOwnedCharInfo.PDEF = Data.PDEF;
            thisOwnedCharInfo.MDEF = Data.MDEF;
            thisOwnedCharInfo.RESI = Data.RESI;
            thisOwnedCharInfo.CRI = Data.CRI;
            thisOwnedCharInfo.AGI = Data.AGI;
            thisOwnedCharInfo.ASPD = Data.ASPD;
            thisOwnedCharInfo.CDMG = Data.CDMG;
            thisOwnedCharInfo.ATK = Data.ATK;
            thisOwnedCharInfo.HPA = Data.HPA;
            thisOwnedCharInfo.HPR = Data.HPR;
            thisOwnedCharInfo.CrestFrameType = Data.CrestFrameType;                                     // 추가된 문양 슬롯의 수            

            // 보유하고 있는 각인
            thisOwnedCharInfo.CrestItem1 = Data.CrestItem1;                             // 보유한 각인 아이템 인덱스 1
            thisOwnedCharInfo.CrestItem1SlotIdx = Data.CrestItem1SlotIdx;               // 각인 아이템 1 슬롯인덱스
            thisOwnedCharInfo.CrestItem2 = Data.CrestItem2;                             // 보유한 각인 아이템 인덱스 2
            thisOwnedCharInfo.CrestItem2SlotIdx = Data.CrestItem2SlotIdx;               // 각인 아이템 2 슬롯인덱스
            thisOwnedCharInfo.CrestItem3 = Data.CrestItem3;                             // 보유한 각인 아이템 인덱스 3
            thisOwnedCharInfo.CrestItem3SlotIdx = Data.CrestItem3SlotIdx;               // 각인 아이템 3 슬롯인덱스
            thisOwnedCharInfo.CrestItem4 = Data.CrestItem4;                             // 보유한 각인 아이템 인덱스 4
            thisOwnedCharInfo.CrestItem4SlotIdx = Data.CrestItem4SlotIdx;               // 각인 아이템 4 슬롯인덱스
            thisOwnedCharInfo.ExceptOwnedItemState = Data.ExceptOwnedItemState;         //미장착 보유장비를 제외하고 계산된 정보 여부 상태 (0: 일반정보, 1 : 미장착 보유장비 제외 정보)

            return thisOwnedCharInfo;
        }

        /// <summary>
        /// Copies the character fields from an OwnedCharInfo into an expedition entry. EquipSlotIdx
        /// is left untouched, which is why ConvertAll and Convert assign it themselves after
        /// calling this overload.
        /// </summary>
        public static ClientExpeditionInfo Set(this ClientExpeditionInfo thisClientExpeditionInfo, OwnedCharInfo Data)
        {
            thisClientExpeditionInfo.OwnedCharInfoIdx = Data.OwnedCharInfoIdx;
            thisClientExpeditionInfo.CID = Data.CID;
            thisClientExpeditionInfo.Class = Data.Class;
            thisClientExpeditionInfo.Grade = Data.Grade;
            thisClientExpeditionInfo.Level = Data.Level;
            thisClientExpeditionInfo.EXP = Data.EXP;
            thisClientExpeditionInfo.HP = Data.HP;
            thisClientExpeditionInfo.STR = Data.STR;
            thisClientExpeditionInfo.DEX = Data.DEX;
            thisClientExpeditionInfo.WIS = Data.WIS;
            thisClientExpeditionInfo.PDEF = Data.PDEF;
            thisClientExpeditionInfo.MDEF = Data.MDEF;
            thisClientExpeditionInfo.RESI = Data.RESI;
            thisClientExpeditionInfo.CRI = Data.CRI;
            thisClientExpeditionInfo.AGI = Data.AGI;
            thisClientExpeditionInfo.ASPD = Data.ASPD;
            thisClientExpeditionInfo.CDMG = Data.CDMG;
            thisClientExpeditionInfo.ATK = Data.ATK;
            thisClientExpeditionInfo.HPA = Data.HPA;
            thisClientExpeditionInfo.HPR = Data.HPR;
            thisClientExpeditionInfo.CrestFrameType = Data.CrestFrameType;                                  // 추가된 문양 슬롯의 수            

            // 보유하고 있는 각인
            thisClientExpeditionInfo.CrestItem1 = Data.CrestItem1;                                          // 보유한 각인 아이템 인덱스 1
            thisClientExpeditionInfo.CrestItem1SlotIdx = Data.CrestItem1SlotIdx;                            // 각인 아이템 1 슬롯인덱스
            thisClientExpeditionInfo.CrestItem2 = Data.CrestItem2;                                          // 보유한 각인 아이템 인덱스 2
            thisClientExpeditionInfo.CrestItem2SlotIdx = Data.CrestItem2SlotIdx;                            // 각인 아이템 2 슬롯인덱스
            thisClientExpeditionInfo.CrestItem3 = Data.CrestItem3;                                          // 보유한 각인 아이템 인덱스 3
            thisClientExpeditionInfo.CrestItem3SlotIdx = Data.CrestItem3SlotIdx;                            // 각인 아이템 3 슬롯인덱스
            thisClientExpeditionInfo.CrestItem4 = Data.CrestItem4;                                          // 보유한 각인 아이템 인덱스 4
            thisClientExpeditionInfo.CrestItem4SlotIdx = Data.CrestItem4SlotIdx;                            // 각인 아이템 4 슬롯인덱스
            thisClientExpeditionInfo.ExceptOwnedItemState = Data.ExceptOwnedItemState;                      //미장착 보유장비를 제외하고 계산된 정보 여부 상태 (0: 일반정보, 1 : 미장착 보유장비 제외 정보)

            return thisClientExpeditionInfo;
        }

        /// <summary>
        /// Same copy as the OwnedCharInfo overload, plus EquipSlotIdx. C# picks this overload
        /// whenever the source's static type is ClientExpeditionInfo, which is how CloneEx and the
        /// list-based Convert keep each source's slot.
        /// </summary>
        public static ClientExpeditionInfo Set(this ClientExpeditionInfo thisClientExpeditionInfo, ClientExpeditionInfo Data)
        {
            thisClientExpeditionInfo.OwnedCharInfoIdx = Data.OwnedCharInfoIdx;
            thisClientExpeditionInfo.CID = Data.CID;
            thisClientExpeditionInfo.Class = Data.Class;
            thisClientExpeditionInfo.Grade = Data.Grade;
            thisClientExpeditionInfo.Level = Data.Level;
            thisClientExpeditionInfo.EXP = Data.EXP;
            thisClientExpeditionInfo.HP = Data.HP;
            thisClientExpeditionInfo.STR = Data.STR;
            thisClientExpeditionInfo.DEX = Data.DEX;
            thisClientExpeditionInfo.WIS = Data.WIS;
            thisClientExpeditionInfo.PDEF = Data.PDEF;
            thisClientExpeditionInfo.MDEF = Data.MDEF;
            thisClientExpeditionInfo.RESI = Data.RESI;
            thisClientExpeditionInfo.CRI = Data.CRI;
            thisClientExpeditionInfo.AGI = Data.AGI;
            thisClientExpeditionInfo.ASPD = Data.ASPD;
            thisClientExpeditionInfo.CDMG = Data.CDMG;
            thisClientExpeditionInfo.ATK = Data.ATK;
            thisClientExpeditionInfo.HPA = Data.HPA;
            thisClientExpeditionInfo.HPR = Data.HPR;
            thisClientExpeditionInfo.CrestFrameType = Data.CrestFrameType;                                  // 추가된 문양 슬롯의 수            

            // 보유하고 있는 각인
            thisClientExpeditionInfo.CrestItem1 = Data.CrestItem1;                                          // 보유한 각인 아이템 인덱스 1
            thisClientExpeditionInfo.CrestItem1SlotIdx = Data.CrestItem1SlotIdx;                            // 각인 아이템 1 슬롯인덱스
            thisClientExpeditionInfo.CrestItem2 = Data.CrestItem2;                                          // 보유한 각인 아이템 인덱스 2
            thisClientExpeditionInfo.CrestItem2SlotIdx = Data.CrestItem2SlotIdx;                            // 각인 아이템 2 슬롯인덱스
            thisClientExpeditionInfo.CrestItem3 = Data.CrestItem3;                                          // 보유한 각인 아이템 인덱스 3
            thisClientExpeditionInfo.CrestItem3SlotIdx = Data.CrestItem3SlotIdx;                            // 각인 아이템 3 슬롯인덱스
            thisClientExpeditionInfo.CrestItem4 = Data.CrestItem4;                                          // 보유한 각인 아이템 인덱스 4
            thisClientExpeditionInfo.CrestItem4SlotIdx = Data.CrestItem4SlotIdx;                            // 각인 아이템 4 슬롯인덱스
            thisClientExpeditionInfo.ExceptOwnedItemState = Data.ExceptOwnedItemState;                      //미장착 보유장비를 제외하고 계산된 정보 여부 상태 (0: 일반정보, 1 : 미장착 보유장비 제외 정보)

            // This one line is all that sets this overload apart from the OwnedCharInfo version.
            thisClientExpeditionInfo.EquipSlotIdx = Data.EquipSlotIdx;

            return thisClientExpeditionInfo;
        }


        /// <summary>
        /// Fills a squad member from an owned character placed in slot EquipSlotIdx and returns it.
        /// A null squad, null data or a slot of 0 or below marks the slot empty instead. CID and
        /// SlotIndex are zeroed on the squad if it exists, and null is returned so callers can
        /// treat null as "no member".
        /// </summary>
        public static Networks.SquadMemberInfo Set(this Networks.SquadMemberInfo thisSquad, int EquipSlotIdx, OwnedCharInfo Data)
        {
            if (thisSquad == null || Data == null || EquipSlotIdx <= 0)
            {
                // Zeroing needs a live squad object; with a null squad the method only returns
                // null.
                if (thisSquad != null)
                {
                    thisSquad.CID = 0;
                    thisSquad.SlotIndex = 0;
                }
                return null;
            }

            thisSquad.PlayerID = Data.OwnedCharInfoIdx;
            thisSquad.CID = Data.CID;
            thisSquad.Grade = Data.Grade;
            // In the default unchecked context the byte cast keeps only the low 8 bits. For
            // example, slot 257 becomes 1, so meaningful slots lie within 1..255.
            thisSquad.SlotIndex = (byte)EquipSlotIdx;

            thisSquad.PlayerLevel = Data.Level;
            thisSquad.HealthPoint = Data.HP;
            thisSquad.Strength = Data.STR;
            thisSquad.Dexterity = Data.DEX;
            thisSquad.Wisdom = Data.WIS;

            thisSquad.AttackPower = Data.ATK;
            thisSquad.PhysicsDefensePower = Data.PDEF;
            thisSquad.MagicDefensePower = Data.MDEF;
            thisSquad.CriticalChanceRate = Data.CRI;
            thisSquad.CriticalDamageMultiplier = Data.CDMG;
            // The mapping renames fields here: AGI feeds EvasionRate, HPA feeds AbsorbHealthRate
            // and HPR feeds HealthRecoveryRatePerSec.
            thisSquad.EvasionRate = Data.AGI;
            thisSquad.AbsorbHealthRate = Data.HPA;
            thisSquad.HealthRecoveryRatePerSec = Data.HPR;

            return thisSquad;
        }

        /// <summary>
        /// Places an expedition entry in its own EquipSlotIdx by passing it on as the OwnedCharInfo
        /// source. An entry with EquipSlotIdx 0, such as one made by Convert(OwnedCharInfo),
        /// therefore clears the squad slot and yields null.
        /// </summary>
        public static Networks.SquadMemberInfo Set(this Networks.SquadMemberInfo thisSquad, ClientExpeditionInfo Data)
        {
            if (thisSquad == null || Data == null)
            {
                return null;
            }
            return thisSquad.Set(Data.EquipSlotIdx, Data);
        }

        /// <summary>
        /// Same as the OwnedCharInfo overload, but it first resolves the character in the owned
        /// list by OwnedCharInfoIdx. An index of 0 is treated as no character.
        /// </summary>
        public static Networks.SquadMemberInfo Set(this Networks.SquadMemberInfo thisSquad, int EquipSlotIdx, long OwnedCharInfoIdx, List<OwnedCharInfo> thisOwnedCharacter)
        {
            if (thisSquad == null || OwnedCharInfoIdx == 0 || EquipSlotIdx <= 0)
            {
                if (thisSquad != null)
                {
                    thisSquad.CID = 0;
                    thisSquad.SlotIndex = 0;
                }
                return null;
            }

            OwnedCharInfo ownedCharInfo = GetOwnedCharByOwnedCharInfoIdx(thisOwnedCharacter, OwnedCharInfoIdx);
            // When the index is non-zero but absent from the list, null is returned without
            // zeroing CID and SlotIndex. Unlike the guard above, the squad keeps whatever it held
            // before.
            if (ownedCharInfo == null)
            {
                return null;
            }

            thisSquad.PlayerID = ownedCharInfo.OwnedCharInfoIdx;
            thisSquad.CID = ownedCharInfo.CID;
            thisSquad.Grade = ownedCharInfo.Grade;
            thisSquad.SlotIndex = (byte)EquipSlotIdx;

            thisSquad.PlayerLevel = ownedCharInfo.Level;
            thisSquad.HealthPoint = ownedCharInfo.HP;
            thisSquad.Strength = ownedCharInfo.STR;
            thisSquad.Dexterity = ownedCharInfo.DEX;
            thisSquad.Wisdom = ownedCharInfo.WIS;

            thisSquad.AttackPower = ownedCharInfo.ATK;
            thisSquad.PhysicsDefensePower = ownedCharInfo.PDEF;
            thisSquad.MagicDefensePower = ownedCharInfo.MDEF;
            thisSquad.CriticalChanceRate = ownedCharInfo.CRI;
            thisSquad.CriticalDamageMultiplier = ownedCharInfo.CDMG;
            thisSquad.EvasionRate = ownedCharInfo.AGI;
            thisSquad.AbsorbHealthRate = ownedCharInfo.HPA;
            thisSquad.HealthRecoveryRatePerSec = ownedCharInfo.HPR;

            return thisSquad;
        }

        /// <summary>
        /// Returns the first owned character with the given CID, or null. If several owned
        /// characters share a CID, only the earliest is found.
        /// </summary>
        public static OwnedCharInfo GetOwnedCharByCID(this List<OwnedCharInfo> thisOwnedCharacter, int CID)
        {
            for (int i = 0, j = thisOwnedCharacter.Count; i < j; i++)
            {
                if (thisOwnedCharacter[i].CID == CID)
                {
                    return thisOwnedCharacter[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up an owned character by OwnedCharInfoIdx. The squad setter and every Convert and
        /// ConvertAll builder depend on this lookup, and a miss there drops or skips the entry.
        /// </summary>
        public static OwnedCharInfo GetOwnedCharByOwnedCharInfoIdx(this List<OwnedCharInfo> thisOwnedCharacter, long OwnedCharInfoIdx)
        {
            for (int i = 0, j = thisOwnedCharacter.Count; i < j; i++)
            {
                if (thisOwnedCharacter[i].OwnedCharInfoIdx == OwnedCharInfoIdx)
                {
                    return thisOwnedCharacter[i];
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the first expedition character occupying the given slot, or null when the slot
        /// is free.
        /// </summary>
        public static ExpeditionChar FindByEquipSlotIdx(this List<ExpeditionChar> thisList, int EquipSlotIdx)
        {
            for (int i = 0, j = thisList.Count; i < j; i++)
            {
                if (thisList[i].EquipSlotIdx == EquipSlotIdx)
                {
                    return thisList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first client expedition entry whose EquipSlotIdx equals the byte argument,
        /// or null.
        /// </summary>
        public static ClientExpeditionInfo GetExpeditionByEquipSlotIdx(this List<ClientExpeditionInfo> thisClientExpeditionInfos, byte EquipSlotIdx)
        {
            for (int i = 0, j = thisClientExpeditionInfos.Count; i < j; i++)
            {
                if (thisClientExpeditionInfos[i].EquipSlotIdx == EquipSlotIdx)
                {
                    return thisClientExpeditionInfos[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first client expedition entry for the given character index, or null. The
        /// long-based AlreadyEstablishedCharacter relies on it.
        /// </summary>
        public static ClientExpeditionInfo GetExpeditionByOwnedCharInfoIdx(this List<ClientExpeditionInfo> thisClientExpeditionInfos, long OwnedCharInfoIdx)
        {
            for (int i = 0, j = thisClientExpeditionInfos.Count; i < j; i++)
            {
                if (thisClientExpeditionInfos[i].OwnedCharInfoIdx == OwnedCharInfoIdx)
                {
                    return thisClientExpeditionInfos[i];
                }
            }
            return null;
        }
        #endregion

        #region Logic
        /// <summary>
        /// True when any expedition entry already uses this CID. A CID of 0 is treated as no
        /// character and always yields false, so empty entries never count as duplicates.
        /// </summary>
        public static bool AlreadyEstablishedCharacter(this List<ClientExpeditionInfo> thisOwnedCharCliendInfos, int CID)
        {
            if (CID == 0)
            {
                return false;
            }
            for (int i = 0, j = thisOwnedCharCliendInfos.Count; i < j; i++)
            {
                if (thisOwnedCharCliendInfos[i].CID == CID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves the entry by OwnedCharInfoIdx, then searches the list by that entry's CID. The
        /// found entry always matches its own CID, so the result is true whenever the index is
        /// present with a non-zero CID. For example, an entry {idx 42, CID 7} gives true. The
        /// result is false when the index is absent or its CID is 0.
        /// </summary>
        public static bool AlreadyEstablishedCharacter(this List<ClientExpeditionInfo> thisOwnedCharCliendInfos, long OwnedCharInfoIdx)
        {
            ClientExpeditionInfo ownedCharInfo = thisOwnedCharCliendInfos.GetExpeditionByOwnedCharInfoIdx(OwnedCharInfoIdx);
            if (ownedCharInfo == null)
            {
                return false;
            }
            return thisOwnedCharCliendInfos.AlreadyEstablishedCharacter(ownedCharInfo.CID);
        }

        /// <summary>
        /// Joins server expedition records with the owned-character list. Each record whose
        /// OwnedCharInfoIdx is found yields a new ClientExpeditionInfo holding the character's
        /// fields and the record's EquipSlotIdx. Records without a matching character are skipped,
        /// so the output can be shorter than the input but keeps its order.
        /// </summary>
        public static List<ClientExpeditionInfo> ConvertAll(this List<ExpeditionInfoData> thisExpeditionInfoData, List<OwnedCharInfo> thisOwnedCharacter)
        {
            List<ClientExpeditionInfo> ownedCharInfos = new List<ClientExpeditionInfo>();
            for (int i = 0, j = thisExpeditionInfoData.Count; i < j; i++)
            {
                OwnedCharInfo ownedCharInfo = GetOwnedCharByOwnedCharInfoIdx(thisOwnedCharacter, thisExpeditionInfoData[i].OwnedCharInfoIdx);
                if (ownedCharInfo != null)
                {
                    ClientExpeditionInfo clientExpeditionInfo = new ClientExpeditionInfo();
                    clientExpeditionInfo = clientExpeditionInfo.Set(ownedCharInfo);
                    clientExpeditionInfo.EquipSlotIdx = thisExpeditionInfoData[i].EquipSlotIdx;
                    ownedCharInfos.Add(clientExpeditionInfo);
                }
            }
            return ownedCharInfos;
        }

        /// <summary>
        /// JSON form of ConvertAll. Each element is cast with "as JSON" and read through
        /// ToLong("OwnedCharInfoIdx") and ToInt("EquipSlotIdx"), then handled like the typed
        /// overload. Elements are expected to be JSON objects, since "as" yields null for anything
        /// else.
        /// </summary>
        public static List<ClientExpeditionInfo> ConvertAll(this List<object> thisExpeditionInfoData, List<OwnedCharInfo> thisOwnedCharacter)
        {
            List<ClientExpeditionInfo> ownedCharInfos = new List<ClientExpeditionInfo>();
            for (int i = 0, j = thisExpeditionInfoData.Count; i < j; i++)
            {
                JSON jObj = thisExpeditionInfoData[i] as JSON;
                OwnedCharInfo ownedCharInfo = GetOwnedCharByOwnedCharInfoIdx(thisOwnedCharacter, jObj.ToLong("OwnedCharInfoIdx"));
                if (ownedCharInfo != null)
                {
                    ClientExpeditionInfo clientExpeditionInfo = new ClientExpeditionInfo();
                    clientExpeditionInfo = clientExpeditionInfo.Set(ownedCharInfo);
                    clientExpeditionInfo.EquipSlotIdx = jObj.ToInt("EquipSlotIdx");
                    ownedCharInfos.Add(clientExpeditionInfo);
                }
            }
            return ownedCharInfos;
        }


        /// <summary>
        /// Expands the five fixed OwnedCharInfoIdx fields into expedition entries for slots 1 to 5
        /// in that order. Indices not found in the owned list are skipped, so list position and
        /// slot can differ. For example, with idx2 missing, the result holds slots 1, 3, 4 and 5 at
        /// positions 0 to 3.
        /// </summary>
        public static List<ClientExpeditionInfo> Convert(this PunitiveExpeditionInfoData thisPunitiveExpeditionInfoData, List<OwnedCharInfo> thisOwnedCharacter)
        {
            List<ClientExpeditionInfo> ownedCharInfos = new List<ClientExpeditionInfo>();
            OwnedCharInfo ownedCharInfo = GetOwnedCharByOwnedCharInfoIdx(thisOwnedCharacter, thisPunitiveExpeditionInfoData.OwnedCharInfoIdx1);
            if (ownedCharInfo != null)
            {
                ClientExpeditionInfo clientExpeditionInfo = new ClientExpeditionInfo();
                clientExpeditionInfo = clientExpeditionInfo.Set(ownedCharInfo);
                // The slot number comes from the field's position: OwnedCharInfoIdx1 always maps
                // to slot 1, OwnedCharInfoIdx2 to slot 2, and so on.
                clientExpeditionInfo.EquipSlotIdx = 1;
                ownedCharInfos.Add(clientExpeditionInfo);
            }

            ownedCharInfo = GetOwnedCharByOwnedCharInfoIdx(thisOwnedCharacter, thisPunitiveExpeditionInfoData.OwnedCharInfoIdx2);
            if (ownedCharInfo != null)
            {
                ClientExpeditionInfo clientExpeditionInfo = new ClientExpeditionInfo();
                clientExpeditionInfo = clientExpeditionInfo.Set(ownedCharInfo);
                clientExpeditionInfo.EquipSlotIdx = 2;
                ownedCharInfos.Add(clientExpeditionInfo);
            }

            ownedCharInfo = GetOwnedCharByOwnedCharInfoIdx(thisOwnedCharacter, thisPunitiveExpeditionInfoData.OwnedCharInfoIdx3);
            if (ownedCharInfo != null)
            {
                ClientExpeditionInfo clientExpeditionInfo = new ClientExpeditionInfo();
                clientExpeditionInfo = clientExpeditionInfo.Set(ownedCharInfo);
                clientExpeditionInfo.EquipSlotIdx = 3;
                ownedCharInfos.Add(clientExpeditionInfo);
            }

            ownedCharInfo = GetOwnedCharByOwnedCharInfoIdx(thisOwnedCharacter, thisPunitiveExpeditionInfoData.OwnedCharInfoIdx4);
            if (ownedCharInfo != null)
            {
                ClientExpeditionInfo clientExpeditionInfo = new ClientExpeditionInfo();
                clientExpeditionInfo = clientExpeditionInfo.Set(ownedCharInfo);
                clientExpeditionInfo.EquipSlotIdx = 4;
                ownedCharInfos.Add(clientExpeditionInfo);
            }

            ownedCharInfo = GetOwnedCharByOwnedCharInfoIdx(thisOwnedCharacter, thisPunitiveExpeditionInfoData.OwnedCharInfoIdx5);
            if (ownedCharInfo != null)
            {
                ClientExpeditionInfo clientExpeditionInfo = new ClientExpeditionInfo();
                clientExpeditionInfo = clientExpeditionInfo.Set(ownedCharInfo);
                clientExpeditionInfo.EquipSlotIdx = 5;
                ownedCharInfos.Add(clientExpeditionInfo);
            }
            return ownedCharInfos;
        }



        /// <summary>
        /// Like the overload above, but it takes the characters from an existing expedition list
        /// and copies them into new instances. The ClientExpeditionInfo Set overload carries each
        /// source's EquipSlotIdx over, so slots are not renumbered 1 to 5 here. Changes to the
        /// returned entries do not touch the source list's objects.
        /// </summary>
        public static List<ClientExpeditionInfo> Convert(this PunitiveExpeditionInfoData thisPunitiveExpeditionInfoData, List<ClientExpeditionInfo> thisExpeditionInfoTabes)
        {
            List<ClientExpeditionInfo> ownedCharInfos = new List<ClientExpeditionInfo>();
            ClientExpeditionInfo ownedCharInfo = thisExpeditionInfoTabes.GetExpeditionByOwnedCharInfoIdx(thisPunitiveExpeditionInfoData.OwnedCharInfoIdx1);
            if (ownedCharInfo != null)
            {
                ClientExpeditionInfo clientExpeditionInfo = new ClientExpeditionInfo();
                clientExpeditionInfo = clientExpeditionInfo.Set(ownedCharInfo);
                ownedCharInfos.Add(clientExpeditionInfo);
            }

            ownedCharInfo = thisExpeditionInfoTabes.GetExpeditionByOwnedCharInfoIdx(thisPunitiveExpeditionInfoData.OwnedCharInfoIdx2);
            if (ownedCharInfo != null)
            {
                ClientExpeditionInfo clientExpeditionInfo = new ClientExpeditionInfo();
                clientExpeditionInfo = clientExpeditionInfo.Set(ownedCharInfo);
                ownedCharInfos.Add(clientExpeditionInfo);
            }

            ownedCharInfo = thisExpeditionInfoTabes.GetExpeditionByOwnedCharInfoIdx(thisPunitiveExpeditionInfoData.OwnedCharInfoIdx3);
            if (ownedCharInfo != null)
            {
                ClientExpeditionInfo clientExpeditionInfo = new ClientExpeditionInfo();
                clientExpeditionInfo = clientExpeditionInfo.Set(ownedCharInfo);
                ownedCharInfos.Add(clientExpeditionInfo);
            }

            ownedCharInfo = thisExpeditionInfoTabes.GetExpeditionByOwnedCharInfoIdx(thisPunitiveExpeditionInfoData.OwnedCharInfoIdx4);
            if (ownedCharInfo != null)
            {
                ClientExpeditionInfo clientExpeditionInfo = new ClientExpeditionInfo();
                clientExpeditionInfo = clientExpeditionInfo.Set(ownedCharInfo);
                ownedCharInfos.Add(clientExpeditionInfo);
            }

            ownedCharInfo = thisExpeditionInfoTabes.GetExpeditionByOwnedCharInfoIdx(thisPunitiveExpeditionInfoData.OwnedCharInfoIdx5);
            if (ownedCharInfo != null)
            {
                ClientExpeditionInfo clientExpeditionInfo = new ClientExpeditionInfo();
                clientExpeditionInfo = clientExpeditionInfo.Set(ownedCharInfo);
                ownedCharInfos.Add(clientExpeditionInfo);
            }
            return ownedCharInfos;
        }


        #endregion
        /// <summary>
        /// Makes a fresh ClientExpeditionInfo from an owned character with EquipSlotIdx 0, meaning
        /// it is not placed in any slot. A null input gives null.
        /// </summary>
        public static ClientExpeditionInfo Convert(this OwnedCharInfo thisOwnedCharInfo)
        {
            if (thisOwnedCharInfo == null)
            {
                return null;
            }

            return new ClientExpeditionInfo
            {
                OwnedCharInfoIdx = thisOwnedCharInfo.OwnedCharInfoIdx,
                CID = thisOwnedCharInfo.CID,
                Class = thisOwnedCharInfo.Class,
                Grade = thisOwnedCharInfo.Grade,
                Level = thisOwnedCharInfo.Level,
                EXP = thisOwnedCharInfo.EXP,
                HP = thisOwnedCharInfo.HP,
                STR = thisOwnedCharInfo.STR,
                DEX = thisOwnedCharInfo.DEX,
                WIS = thisOwnedCharInfo.WIS,
                PDEF = thisOwnedCharInfo.PDEF,
                MDEF = thisOwnedCharInfo.MDEF,
                RESI = thisOwnedCharInfo.RESI,
                CRI = thisOwnedCharInfo.CRI,
                AGI = thisOwnedCharInfo.AGI,
                ASPD = thisOwnedCharInfo.ASPD,
                CDMG = thisOwnedCharInfo.CDMG,
                ATK = thisOwnedCharInfo.ATK,
                CrestFrameType = thisOwnedCharInfo.CrestFrameType,
                CrestItem1 = thisOwnedCharInfo.CrestItem1,
                CrestItem1SlotIdx = thisOwnedCharInfo.CrestItem1SlotIdx,
                CrestItem2 = thisOwnedCharInfo.CrestItem2,
                CrestItem2SlotIdx = thisOwnedCharInfo.CrestItem2SlotIdx,
                CrestItem3 = thisOwnedCharInfo.CrestItem3,
                CrestItem3SlotIdx = thisOwnedCharInfo.CrestItem3SlotIdx,
                CrestItem4 = thisOwnedCharInfo.CrestItem4,
                CrestItem4SlotIdx = thisOwnedCharInfo.CrestItem4SlotIdx,
                ExceptOwnedItemState = thisOwnedCharInfo.ExceptOwnedItemState,
                EquipSlotIdx = 0

            };
        }

        /// <summary>
        /// Moves every non-zero value toward the front in place, keeping their relative order, and
        /// leaves the zeros at the end. A null array is ignored. For example, {0, 5, 0, 7} becomes
        /// {5, 0, 0, 7} at i = 0, then {5, 7, 0, 0} at i = 1.
        /// </summary>
        public static void PullEmptyField(this long[] targetArray)
        {
            if (targetArray == null)
            {
                return;
            }
            int length = targetArray.Length;
            for (int i = 0; i < length; i++)
            {
                if (targetArray[i] != 0)
                {
                    continue;
                }
                // For a zero at i, the inner scan takes the nearest later non-zero value and moves
                // it into i. If none remain, everything from i onward is already zero. Worst-case
                // work is quadratic in the array length.
                for (int j = i + 1; j < length; j++)
                {
                    if (targetArray[j] == 0)
                    {
                        continue;
                    }

                    targetArray[i] = targetArray[j];
                    targetArray[j] = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Integer version of the same in-place compaction, with the same ordering and null
        /// handling.
        /// </summary>
        public static void PullEmptyField(this int[] targetArray)
        {
            if (targetArray == null)
            {
                return;
            }
            int length = targetArray.Length;
            for (int i = 0; i < length; i++)
            {
                if (targetArray[i] != 0)
                {
                    continue;
                }
                for (int j = i + 1; j < length; j++)
                {
                    if (targetArray[j] == 0)
                    {
                        continue;
                    }

                    targetArray[i] = targetArray[j];
                    targetArray[j] = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Changes text only when the selected-language setting equals 23; null or empty input
        /// returns string.Empty, and any other setting returns src unchanged. It collects the
        /// pieces of text before each "[-]" marker, strips all markers and runs
        /// Korean.ReplacePPWord on the plain text. It then puts a marker back after every
        /// occurrence of each collected piece.
        /// </summary>
        public static string ReplacePPWord(this string src)
        {
            if (string.IsNullOrEmpty(src))
            {
                return string.Empty;
            }

            if (Singleton<HHPlayerSetting>.instance.ToggleSelectedLanguage != 23)
            {
                return src;
            }

            List<string> pTargetWords = new List<string>();
            int currentIndex = 0;
            while(true)
            {
                // Trace for "AB[-]CD[-]": the search from 0 finds index 2 and collects "AB", the
                // next from 5 finds 7 and collects "CD", and the one from 10 finds nothing. A
                // marker at position 0 also ends the scan, because only indexes above 0 continue
                // it.
                int findIndex = src.IndexOf("[-]", currentIndex);
                if (findIndex > 0)
                {
                    string targetWord = src.Substring(currentIndex, findIndex - currentIndex);
                    // Empty pieces, which come from two markers in a row, are skipped. Repeated
                    // pieces are kept only once, so each piece gets one Replace pass below.
                    if (targetWord.Length > 0 && !pTargetWords.Contains(targetWord))
                    {
                        pTargetWords.Add(targetWord);
                    }
                    // The next scan starts right after the marker just found.
                    currentIndex = findIndex + 3;
                }
                else
                {
                    break;
                }
            }

            string rlt = Korean.ReplacePPWord(src.Replace("[-]", string.Empty));
            for (int i = 0, j = pTargetWords.Count; i < j; i++)
            {
                // Replace hits every occurrence of the piece in the result, not only the one that
                // carried a marker. A piece that Korean.ReplacePPWord altered is no longer found,
                // so no marker is restored for it.
                rlt = rlt.Replace(pTargetWords[i], string.Format("{0}{1}", pTargetWords[i], "[-]"));
            }

            return rlt;
        }

        /// <summary>
        /// Builds a six-digit uppercase hex string from r, g and b, ignoring alpha. Each channel is
        /// scaled by 255 and truncated: for example, 0.5 gives 127.5, then 127, then "7F". Channels
        /// outside 0..1 give values that X2 does not hold to two digits.
        /// </summary>
        public static string ColorToRGBHexString(this Color color)
        {
            int r = (int)(color.r * 255f);
            int g = (int)(color.g * 255f);
            int b = (int)(color.b * 255f);

            return string.Format("{0:X2}{1:X2}{2:X2}", r, g, b);
        }

        #region ButtonHelper NGUI UIButton
        /// <summary>
        /// Binds a Unity object into parameter slot index of the delegate, with no field and with
        /// the object's runtime type as the expected type.
        /// </summary>
        public static void SetParameter(this EventDelegate target, int index, UnityEngine.Object obj)
        {
            SetParameter(target, index, obj, null, null);
        }

        /// <summary>
        /// Same binding, but with an explicit expected type and no field.
        /// </summary>
        public static void SetParameter(this EventDelegate target, int index, UnityEngine.Object obj, System.Type type)
        {
            SetParameter(target, index, obj, type, null);
        }

        /// <summary>
        /// Core object overload. It does nothing when the delegate is null or has no slot at index;
        /// otherwise it writes obj, field and expectedType into that slot.
        /// </summary>
        public static void SetParameter(this EventDelegate target, int index, UnityEngine.Object obj, System.Type type, string field)
        {
            if (target == null || target.parameters.Length <= index)
            {
                return;
            }
            EventDelegate.Parameter[] parameters = target.parameters;
            parameters[index].obj = obj;
            parameters[index].field = field;
            // An explicit type takes precedence over the runtime type of obj. When type is null,
            // obj.GetType() is used, so obj must then be non-null.
            parameters[index].expectedType = (type == null) ? obj.GetType() : type;
        }

        /// <summary>
        /// Stores a plain value rather than an object reference in parameter slot index. A null
        /// delegate or an out-of-range index is ignored.
        /// </summary>
        public static void SetParameter(this EventDelegate target, int index, object obj)
        {
            if (target == null || target.parameters.Length <= index)
            {
                return;
            }
            target.parameters[index].value = obj;
        }

        /// <summary>
        /// Appends a delegate that calls the method named func on targetMono, with no bound
        /// argument.
        /// </summary>
        public static void AddDelegate(this List<EventDelegate> target, MonoBehaviour targetMono, string func)
        {
            AddDelegate(target, targetMono, func, null, null, null);
        }

        public static void AddDelegate(this List<EventDelegate> target, MonoBehaviour targetMono, string func, UnityEngine.Object obj, System.Type type)
        {
            AddDelegate(target, targetMono, func, obj, type, null);
        }

        /// <summary>
        /// Creates a delegate for the method named func on targetMono and appends it, binding obj
        /// to the first parameter when obj is given. If obj is supplied but the method takes no
        /// parameters, the delegate is dropped entirely rather than added without the argument.
        /// </summary>
        public static void AddDelegate(this List<EventDelegate> target, MonoBehaviour targetMono, string func, UnityEngine.Object obj, System.Type type, string field)
        {
            if (target == null || targetMono == null || string.IsNullOrEmpty(func))
            {
                return;
            }

            EventDelegate eventDelegate = new EventDelegate(targetMono, func);
            if (obj != null)
            {
                // function의 파라메터 중 Object형은 없는 경우
                if (eventDelegate.parameters.Length <= 0)
                {
                    return;
                }
                SetParameter(eventDelegate, 0, obj, type, field);
            }
            target.Add(eventDelegate);
        }

        /// <summary>
        /// Value-based twin of the overload above: obj is stored as parameter 0's value, and the
        /// same early return applies when the method has no parameters.
        /// </summary>
        public static void AddDelegate(this List<EventDelegate> target, MonoBehaviour targetMono, string func, object obj)
        {
            if (target == null || targetMono == null || string.IsNullOrEmpty(func))
            {
                return;
            }

            EventDelegate eventDelegate = new EventDelegate(targetMono, func);
            if (obj != null)
            {
                // function의 파라메터 중 Object형은 없는 경우
                if (eventDelegate.parameters.Length <= 0)
                {
                    return;
                }
                SetParameter(eventDelegate, 0, obj);
            }
            target.Add(eventDelegate);
        }

        /// <summary>
        /// Appends a delegate wrapping a parameterless callback; a null list or callback is
        /// ignored.
        /// </summary>
        public static void AddDelegateExt(this List<EventDelegate> target, EventDelegate.Callback cb)
        {
            if (target == null || cb == null)
            {
                return;
            }

            target.Add(new EventDelegate(cb));
        }



        /// <summary>
        /// Appends a delegate built from an Action&lt;object&gt; callback together with its
        /// argument.
        /// </summary>
        public static void AddDelegateExt(this List<EventDelegate> target, System.Action<object> cb, object arg)
        {
            if (target == null || cb == null)
            {
                return;
            }
            target.Add(new EventDelegate(cb, arg));
        }


        /// <summary>
        /// Builds a delegate from an Action&lt;object&gt; callback and, when obj is given, writes
        /// obj, field and expected type straight into parameters[0]. It relies on the callback's
        /// single parameter being present.
        /// </summary>
        public static void AddDelegateExt(this List<EventDelegate> target, System.Action<object> cb, UnityEngine.Object obj, System.Type type, string field)
        {
            if (target == null || cb == null)
            {
                return;
            }

            EventDelegate eventDelegate = new EventDelegate(cb);
            if (obj != null)
            {
                EventDelegate.Parameter[] parameters = eventDelegate.parameters;
                parameters[0].obj = obj;
                parameters[0].field = field;
                parameters[0].expectedType = (type == null) ? obj.GetType() : type;
            }
            target.Add(eventDelegate);
        }

        /// <summary>
        /// Appends entries from events to target, at most as many as the method named func on
        /// targetMono has parameters. The EventDelegate built here serves only to read that count.
        /// For example, with 3 events and a two-parameter method, events[0] and events[1] are
        /// added. Nothing is added when events is null or empty.
        /// </summary>
        public static void AddDelegates(this List<EventDelegate> target, MonoBehaviour targetMono, string func, List<EventDelegate> events)
        {
            if (target == null || targetMono == null || string.IsNullOrEmpty(func) || events == null || events.Count == 0)
            {
                return;
            }
            EventDelegate eventDelegate = new EventDelegate(targetMono, func);
            int length = events.Count;
            if (eventDelegate.parameters.Length < events.Count)
            {
                length = eventDelegate.parameters.Length;
            }
            for (int i = 0; i < length; i++)
            {
                target.Add(events[i]);
            }
        }
        #endregion

        /// <summary>
        /// Appends one inventory entry per persistent item. OwnedPersistentItemInfoIdx goes into
        /// OwnedItemInfoIdx, along with type, code and the accumulate and used counts. Null or
        /// empty input leaves the target unchanged.
        /// </summary>
        public static void AddRange(this List<OwnedInventoryItemInfo> target, List<OwnedPersistentItemInfo> addDatas)
        {
            if (addDatas == null || addDatas.Count == 0)
            {
                return;
            }

            if (target == null)
            {
                target = new List<OwnedInventoryItemInfo>();
            }
            for (int i = 0, j = addDatas.Count; i < j; i++)
            {
                OwnedInventoryItemInfo ownedItemInfo = new OwnedInventoryItemInfo();
                ownedItemInfo.OwnedItemInfoIdx = addDatas[i].OwnedPersistentItemInfoIdx;
                ownedItemInfo.ItemType = addDatas[i].ItemType;
                ownedItemInfo.ItemCode = addDatas[i].ItemCode;
                ownedItemInfo.AccumulateCount = addDatas[i].AccumulateCount;
                ownedItemInfo.UsedCount = addDatas[i].UsedCount;
                target.Add(ownedItemInfo);
            }
        }

        /// <summary>
        /// Single-item form of the persistent AddRange, using the same field mapping; a null item
        /// is ignored.
        /// </summary>
        public static void Add(this List<OwnedInventoryItemInfo> target, OwnedPersistentItemInfo addData)
        {
            if (addData == null)
            {
                return;
            }

            if (target == null)
            {
                target = new List<OwnedInventoryItemInfo>();
            }

            OwnedInventoryItemInfo ownedItemInfo = new OwnedInventoryItemInfo();
            ownedItemInfo.OwnedItemInfoIdx = addData.OwnedPersistentItemInfoIdx;
            ownedItemInfo.ItemType = addData.ItemType;
            ownedItemInfo.ItemCode = addData.ItemCode;
            ownedItemInfo.AccumulateCount = addData.AccumulateCount;
            ownedItemInfo.UsedCount = addData.UsedCount;
            target.Add(ownedItemInfo);
        }

        /// <summary>
        /// Consumable counterpart of the persistent AddRange: OwnedConsumableItemInfoIdx fills
        /// OwnedItemInfoIdx, and the other fields map the same way.
        /// </summary>
        public static void AddRange(this List<OwnedInventoryItemInfo> target, List<OwnedConsumableItemInfo> addDatas)
        {
            if (addDatas == null || addDatas.Count == 0)
            {
                return;
            }

            if (target == null)
            {
                target = new List<OwnedInventoryItemInfo>();
            }
            for (int i = 0, j = addDatas.Count; i < j; i++)
            {
                OwnedInventoryItemInfo ownedItemInfo = new OwnedInventoryItemInfo();
                ownedItemInfo.OwnedItemInfoIdx = addDatas[i].OwnedConsumableItemInfoIdx;
                ownedItemInfo.ItemType = addDatas[i].ItemType;
                ownedItemInfo.ItemCode = addDatas[i].ItemCode;
                ownedItemInfo.AccumulateCount = addDatas[i].AccumulateCount;
                ownedItemInfo.UsedCount = addDatas[i].UsedCount;
                target.Add(ownedItemInfo);
            }
        }

        /// <summary>
        /// Single consumable item, using the same mapping as the consumable AddRange; a null item
        /// is ignored.
        /// </summary>
        public static void Add(this List<OwnedInventoryItemInfo> target, OwnedConsumableItemInfo addData)
        {
            if (addData == null)
            {
                return;
            }

            if (target == null)
            {
                target = new List<OwnedInventoryItemInfo>();
            }

            OwnedInventoryItemInfo ownedItemInfo = new OwnedInventoryItemInfo();
            ownedItemInfo.OwnedItemInfoIdx = addData.OwnedConsumableItemInfoIdx;
            ownedItemInfo.ItemType = addData.ItemType;
            ownedItemInfo.ItemCode = addData.ItemCode;
            ownedItemInfo.AccumulateCount = addData.AccumulateCount;
            ownedItemInfo.UsedCount = addData.UsedCount;
            target.Add(ownedItemInfo);
        }


        /// <summary>
        /// Converts regular shop entries to limited-shop entries field by field. Price is cast to
        /// int, PurchasingLimit is fixed at 0 and every entry is marked purchasable. The input list
        /// must not be null; an empty one gives an empty result.
        /// </summary>
        public static List<LimitedShopItemInfoData> ToLimitedShopItemInfos(this List<cgt_ShopItemInfo> ShopItemInfos)
        {
            List<LimitedShopItemInfoData> limitedShopItemInfos = new List<LimitedShopItemInfoData>();
            for (int i = 0, j = ShopItemInfos.Count; i < j; i++)
            {
                LimitedShopItemInfoData limitedShopItemInfo = new LimitedShopItemInfoData();
                limitedShopItemInfo.ItemIdx = ShopItemInfos[i].ItemIdx;
                limitedShopItemInfo.ViewCategory = ShopItemInfos[i].ViewCategory;
                limitedShopItemInfo.ViewState = ShopItemInfos[i].ViewState;
                limitedShopItemInfo.ViewOrder = ShopItemInfos[i].ViewOrder;
                limitedShopItemInfo.ItemCode = ShopItemInfos[i].ItemCode;
                limitedShopItemInfo.RefCode = ShopItemInfos[i].RefCode;
                limitedShopItemInfo.ItemName = ShopItemInfos[i].ItemName;
                limitedShopItemInfo.CurrencyType = ShopItemInfos[i].CurrencyType;
                limitedShopItemInfo.Price = (int)ShopItemInfos[i].Price;
                limitedShopItemInfo.PurchasingLimit = 0;                                                            // 어차피 몇개 구매할수있는지 알수 없다.
                limitedShopItemInfo.PurchaseRewardItemType = ShopItemInfos[i].PurchaseRewardItemType;
                limitedShopItemInfo.RewardAmount = ShopItemInfos[i].RewardAmount;
                limitedShopItemInfo.ThumbImg = ShopItemInfos[i].ThumbImg;
                limitedShopItemInfo.Descriptions = ShopItemInfos[i].Descriptions;
                limitedShopItemInfo.IsPurchasable = true;
                limitedShopItemInfos.Add(limitedShopItemInfo);
            }
            return limitedShopItemInfos;
        }

        /// <summary>
        /// Copies the list entry by entry into new ClientExpeditionInfo objects through the
        /// ClientExpeditionInfo Set overload, so EquipSlotIdx is kept. A null list gives an empty
        /// list rather than null.
        /// </summary>
        public static List<ClientExpeditionInfo> CloneEx(this List<ClientExpeditionInfo> origin)
        {
            List<ClientExpeditionInfo> clones = new List<ClientExpeditionInfo>();
            for (int i = 0, j = (origin == null) ? 0 : origin.Count; i < j; i++)
            {
                ClientExpeditionInfo clone = new ClientExpeditionInfo();
                clone.Set(origin[i]);
                clones.Add(clone);
            }
            return clones;
        }

        /// <summary>
        /// Writes an obstacle to a JSON object with keys localPosition, invertPolygon, shapeType,
        /// extraOffset and polyColliders, which DeserializePolyNavObstacleData reads back. Vectors
        /// go through JSON's explicit conversion, and a null obstacle yields null.
        /// </summary>
        public static JSON SerializePolyNavObstacleData(this PolyNavObstacleData thisPolyNavObstacleData)
        {
            if (thisPolyNavObstacleData == null)
            {
                return null;
            }
            JSON jObj = new JSON();
            jObj["localPosition"] = (JSON)thisPolyNavObstacleData.localPosition;
            jObj["invertPolygon"] = thisPolyNavObstacleData.invertPolygon;
            jObj["shapeType"] = thisPolyNavObstacleData.shapeType;
            jObj["extraOffset"] = thisPolyNavObstacleData.extraOffset;

            // polyColliders is always written, as an empty list when the source array is null, so
            // the key is present in every output.
            List<object> listPolyColliders = new List<object>();
            if (thisPolyNavObstacleData.polyColliders != null)
            {
                // Here i holds the outer array length and j is the running index. Each inner
                // Vector2 array becomes a nested list of converted points.
                for (int i = (thisPolyNavObstacleData.polyColliders == null) ? 0 : thisPolyNavObstacleData.polyColliders.Length, j = 0; j < i; j++)
                {
                    List<object> listPolyCollider = new List<object>();
                    for (int m = 0, n = thisPolyNavObstacleData.polyColliders[j].Length; m < n; m++)
                    {
                        listPolyCollider.Add((JSON)thisPolyNavObstacleData.polyColliders[j][m]);
                    }
                    listPolyColliders.Add(listPolyCollider);
                }
            }
            jObj["polyColliders"] = listPolyColliders;

            return jObj;
        }

        /// <summary>
        /// Rebuilds an obstacle from JSON written by SerializePolyNavObstacleData; null gives null.
        /// When polyColliders is missing or empty, the field keeps the value of a newly constructed
        /// object. An empty inner list leaves that row null, so an empty row does not come back as
        /// an empty array.
        /// </summary>
        public static PolyNavObstacleData DeserializePolyNavObstacleData(this JSON thisJson)
        {
            if (thisJson == null)
            {
                return null;
            }
            PolyNavObstacleData polyNavObstacleData = new PolyNavObstacleData();
            polyNavObstacleData.localPosition = thisJson.ToVector3("localPosition");
            polyNavObstacleData.invertPolygon = thisJson.ToBoolean("invertPolygon");
            polyNavObstacleData.shapeType = thisJson.ToInt("shapeType");
            polyNavObstacleData.extraOffset = thisJson.ToFloat("extraOffset");

            List<object> listPolyColliders = thisJson["polyColliders"] as List<object>;
            int listPolyCollidersCnt = (listPolyColliders == null) ? 0 : listPolyColliders.Count;
            if (listPolyCollidersCnt > 0)
            {
                // The outer array is sized to the JSON list, so an element that is not a list
                // leaves its row null instead of shortening the array.
                polyNavObstacleData.polyColliders = new Vector2[listPolyCollidersCnt][];
                for (int i = 0, j = listPolyCollidersCnt; i < j; i++)
                {
                    List<object> listPolyCollider = listPolyColliders[i] as List<object>;
                    int listPolyColliderCnt = (listPolyCollider != null) ? listPolyCollider.Count : 0;
                    if (listPolyColliderCnt > 0)
                    {
                        polyNavObstacleData.polyColliders[i] = new Vector2[listPolyColliderCnt];
                        for (int m = 0, n = listPolyColliderCnt; m < n; m++)
                        {
                            JSON item = listPolyCollider[m] as JSON;
                            // Each point must be a JSON object with "x" and "y" entries that
                            // System.Convert.ToSingle can convert.
                            polyNavObstacleData.polyColliders[i][m] = new Vector2(System.Convert.ToSingle(item["x"]), System.Convert.ToSingle(item["y"]));
                        }
                    }
                }
            }
            return polyNavObstacleData;
        }

        /// <summary>
        /// Writes the navigation data with keys position, inflateRadius, polyColliders and
        /// PolyNavObstacleDatum, nesting each obstacle through SerializePolyNavObstacleData. The
        /// collider part follows the same layout as the obstacle writer.
        /// </summary>
        public static JSON SerializePolyNav2DData(this PolyNav2DData thisPolyNav2DData)
        {
            if (thisPolyNav2DData == null)
            {
                return null;
            }

            JSON jObj = new JSON();
            jObj["position"] = (JSON)thisPolyNav2DData.position;
            jObj["inflateRadius"] = thisPolyNav2DData.inflateRadius;
            List<object> listPolyColliders = new List<object>();
            if (thisPolyNav2DData.polyColliders != null)
            {
                for (int i = (thisPolyNav2DData.polyColliders == null) ? 0 : thisPolyNav2DData.polyColliders.Length, j = 0; j < i; j++)
                {
                    List<object> listPolyCollider = new List<object>();
                    for (int m = 0, n = thisPolyNav2DData.polyColliders[j].Length; m < n; m++)
                    {
                        listPolyCollider.Add((JSON)thisPolyNav2DData.polyColliders[j][m]);
                    }
                    listPolyColliders.Add(listPolyCollider);
                }
            }
            jObj["polyColliders"] = listPolyColliders;

            List<object> listPolyNavObstacleData = new List<object>();
            if (thisPolyNav2DData.PolyNavObstacleDatum != null)
            {
                for (int i = 0, j = thisPolyNav2DData.PolyNavObstacleDatum.Length; i < j; i++)
                {
                    JSON item = thisPolyNav2DData.PolyNavObstacleDatum[i].SerializePolyNavObstacleData();
                    // A null obstacle serializes to null and is skipped. The written list can then
                    // be shorter than the array, and later obstacles move down one index when read
                    // back.
                    if(item != null)
                    {
                        listPolyNavObstacleData.Add(item);
                    }
                }
            }
            jObj["PolyNavObstacleDatum"] = listPolyNavObstacleData;

            return jObj;
        }

        /// <summary>
        /// Reverse of SerializePolyNav2DData; null gives null. Collider rows follow the same rules
        /// as the obstacle reader, including null rows for empty inner lists.
        /// </summary>
        public static PolyNav2DData DeserializePolyNav2DData(this JSON thisJson)
        {
            if (thisJson == null)
            {
                return null;
            }

            PolyNav2DData polyNavObstacleData = new PolyNav2DData();
            polyNavObstacleData.position = thisJson.ToVector3("position");
            polyNavObstacleData.inflateRadius = thisJson.ToFloat("inflateRadius");

            List<object> listPolyColliders = thisJson["polyColliders"] as List<object>;
            int listPolyCollidersCnt = (listPolyColliders == null) ? 0 : listPolyColliders.Count;
            if (listPolyCollidersCnt > 0)
            {
                polyNavObstacleData.polyColliders = new Vector2[listPolyCollidersCnt][];
                for (int i = 0, j = listPolyCollidersCnt; i < j; i++)
                {
                    List<object> listPolyCollider = listPolyColliders[i] as List<object>;
                    int listPolyColliderCnt = (listPolyCollider != null) ? listPolyCollider.Count : 0;
                    if (listPolyColliderCnt > 0)
                    {
                        polyNavObstacleData.polyColliders[i] = new Vector2[listPolyColliderCnt];
                        for (int m = 0, n = listPolyColliderCnt; m < n; m++)
                        {
                            JSON item = listPolyCollider[m] as JSON;
                            polyNavObstacleData.polyColliders[i][m] = new Vector2(System.Convert.ToSingle(item["x"]), System.Convert.ToSingle(item["y"]));
                        }
                    }
                }
            }

            List<object> listPolyNavObstacleData = thisJson["PolyNavObstacleDatum"] as List<object>;
            int listPolyNavObstacleDataCnt = (listPolyNavObstacleData != null) ? listPolyNavObstacleData.Count : 0;
            if (listPolyNavObstacleDataCnt > 0)
            {
                polyNavObstacleData.PolyNavObstacleDatum = new PolyNavObstacleData[listPolyNavObstacleDataCnt];
                for (int i = 0, j = listPolyNavObstacleDataCnt; i < j; i++)
                {
                    // Each element is cast to JSON. A non-JSON element becomes null, the extension
                    // call on it returns null, and that array slot is left null.
                    polyNavObstacleData.PolyNavObstacleDatum[i] = (listPolyNavObstacleData[i] as JSON).DeserializePolyNavObstacleData();
                }
            }
            else
            {
                // An absent or empty obstacle list yields a zero-length array instead of null, so
                // callers can loop over PolyNavObstacleDatum without a null check.
                polyNavObstacleData.PolyNavObstacleDatum = new PolyNavObstacleData[0];
            }
            return polyNavObstacleData;
        }
    }
    #endregion
}
