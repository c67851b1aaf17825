using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Telnolor.Helper;
using Telnolor.Core;

using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;

using VoxelBusters.NativePlugins;

namespace Telnolor.HiddenHeart.Common
{
    public class HHLocalNotification
    {
        private const string NotifyID_ScenarioPlayTicketCharge = "NotifyID_ScenarioPlayTicketCharge";
        private const string NotifyID_CrestFormChangeComplete = "NotifyID_CrestFormChange";
        private const string NotifyID_ItemShopRefresh = "NotifyID_ItemShopRefresh";

        public static void Receive_ActiveNotify()
        {
            if (Singleton<HHPlayerSetting>.instance.AlertSetting_ScenarioPlayTicket)
                Receive_ScenarioPlayTicketFullCharge();
            if (Singleton<HHPlayerSetting>.instance.AlertSetting_RefreshShop)
                Receive_ItemShopRefresh();
            if (Singleton<HHPlayerSetting>.instance.AlertSetting_CrestFormChange)
                Receive_CrestFormChangeComplete();
        }

        public static void Unreceived_AllNotify()
        {
            NPBinding.NotificationService.CancelAllLocalNotification();
        }

        public static void ResetLocalNotify()
        {
            Unreceived_AllNotify();
            Receive_ActiveNotify();
        }


        //====================================================================
        // 플레이티켓 만충예약
        //====================================================================
        public static void Receive_ScenarioPlayTicketFullCharge()
        {
            int _notifyID = 10001;
            // 알림 타이틀, 내용 문구
            if (NxSingleton<HHArchetypeDataManager>.instance != null)
            {
                cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData(NotifyID_ScenarioPlayTicketCharge);
                if (gameFixedData != null)
                    _notifyID = gameFixedData.IntValue;
            }
            var notifyTitle     = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText(string.Format("NOTIFY_{0}_TITLE", _notifyID));
            var notifyDesc      = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText(string.Format("NOTIFY_{0}_DESC", _notifyID));
            if (notifyTitle == null || notifyDesc == null)
                return;
            // 최대예약시간 구하기
            NPBinding.NotificationService.CancelLocalNotification(_notifyID.ToString());
            TimeSpan maxChargeRemainTime = ScenarioPlayTicket_MaxChargeTime();
            if (maxChargeRemainTime.TotalSeconds <= 1)
                return;
#if UNITY_EDITOR
            Debug.Log("Receive_ScenarioPlayTicketFullCharge _fireDateTime : " + (DateTime.Now + maxChargeRemainTime).ToString());
#endif
            // 전송
            CrossPlatformNotification notification = CreateNotification(
                _notifyID.ToString(),
                notifyTitle.TextValue,
                notifyDesc.TextValue,
                (long)maxChargeRemainTime.TotalSeconds
            );
            NPBinding.NotificationService.ScheduleLocalNotification( notification );
        }
        private static TimeSpan ScenarioPlayTicket_MaxChargeTime()
        {
            if (NxSingleton<HHArchetypeDataManager>.instance == null ||
                NxSingleton<HHNetworkPlayer>.instance == null ||
                NxSingleton<HHNetworkPlayer>.instance.PlayerInfo == null ||
                NxSingleton<HHNetworkPlayer>.instance.PlayerInfo.ShoesTicketNextChargeDate == DateTime.MinValue ||
                NxSingleton<HHNetworkPlayer>.instance.PlayerInfo.ShoesTicketNextChargeDate == DateTime.MaxValue)
                return new TimeSpan();

            // 최대충전량
            int maxChargedPlayTicket = 30;
            cgt_ChargePlayTicketConstraint chargePlayTicketConstraint = NxSingleton<HHArchetypeDataManager>.instance.GetChargePlayTicketConstraint(NxSingleton<HHNetworkPlayer>.instance.PlayerLevel);
            if (chargePlayTicketConstraint != null)
                maxChargedPlayTicket = chargePlayTicketConstraint.MaxTicket;
            if (NxSingleton<HHNetworkPlayer>.instance.PlayerInfo.ShoesPlayTicket >= maxChargedPlayTicket)
                return new TimeSpan();

            // 충전단위시간(분)
            int chargeMinuite_PerTime = 10;
            cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("ScenarioPlayTicketChargeTime");
            if (gameFixedData != null)
                chargeMinuite_PerTime = gameFixedData.IntValue;
            int maxChargeMinute = (maxChargedPlayTicket-NxSingleton<HHNetworkPlayer>.instance.PlayerInfo.ShoesPlayTicket-1) * chargeMinuite_PerTime;
            try
            {
                DateTime nextChargedDate = NxSingleton<HHNetworkPlayer>.instance.PlayerInfo.ShoesTicketNextChargeDate;
                DateTime maxChargedDate  = nextChargedDate.AddMinutes((double)maxChargeMinute);
                maxChargedDate = maxChargedDate.AddSeconds(1);
                return (maxChargedDate-DateTime.UtcNow);
            }catch(Exception)
            {
            }
            return new TimeSpan();
        }
        public static void Unreceived_ScenarioPlayTicketFullCharge()
        {
            int _notifyID = 10001;
            if (NxSingleton<HHArchetypeDataManager>.instance != null)
            {
                cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData(NotifyID_ScenarioPlayTicketCharge);
                if (gameFixedData != null)
                    _notifyID = gameFixedData.IntValue;
            }
            NPBinding.NotificationService.CancelLocalNotification(_notifyID.ToString());
        }

        //====================================================================
        // 교환상점 제품 새로고침 알림
        //====================================================================
        public static void Receive_ItemShopRefresh()
        {
            int _notifyID = 10011;
            // 알림 타이틀, 내용 문구
            if (NxSingleton<HHArchetypeDataManager>.instance != null)
            {
                cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData(NotifyID_ItemShopRefresh);
                if (gameFixedData != null)
                    _notifyID = gameFixedData.IntValue;
            }
            var notifyTitle     = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText(string.Format("NOTIFY_{0}_TITLE", _notifyID));
            var notifyDesc      = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText(string.Format("NOTIFY_{0}_DESC", _notifyID));
            if (notifyTitle == null || notifyDesc == null)
                return;

            // 새로고침 텀조회
            try
            {
                int refreshHourTermValue = 3;
                if (NxSingleton<HHArchetypeDataManager>.instance != null)
                {
                    cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("ItemShop_RefreshTerm");
                    if (gameFixedData != null)
                        refreshHourTermValue = gameFixedData.IntValue;
                }
                DateTime currentUtcTime = DateTime.UtcNow;
                DateTime baseTime = new DateTime(currentUtcTime.Year, currentUtcTime.Month, currentUtcTime.Day, currentUtcTime.Hour, 0, 1, DateTimeKind.Utc);
                do
                {
                    baseTime = baseTime.AddHours(1);
                }while(baseTime.Hour % refreshHourTermValue != 0);

                // 전송
                for(int idx=0, length=(24/refreshHourTermValue); idx < length; ++idx)
                {
                    string __notifyID = string.Format("{0}_{1:00}", _notifyID, idx);
                    NPBinding.NotificationService.CancelLocalNotification(__notifyID);
                    CrossPlatformNotification notification = CreateNotification(
                        __notifyID,
                        notifyTitle.TextValue,
                        notifyDesc.TextValue,
                        baseTime,
                        eNotificationRepeatInterval.EVERY_DAY
                    );
                    NPBinding.NotificationService.ScheduleLocalNotification( notification );
                    baseTime = baseTime.AddHours(refreshHourTermValue);
                }
            }catch(Exception)
            {
            }
        }
        public static void Unreceived_ItemShopRefresh()
        {
            int _notifyID = 10011;
            if (NxSingleton<HHArchetypeDataManager>.instance != null)
            {
                cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData(NotifyID_ItemShopRefresh);
                if (gameFixedData != null)
                    _notifyID = gameFixedData.IntValue;
            }
            // 새로고침 텀조회
            int refreshHourTermValue = 3;
            if (NxSingleton<HHArchetypeDataManager>.instance != null)
            {
                cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("ItemShop_RefreshTerm");
                if (gameFixedData != null)
                    refreshHourTermValue = gameFixedData.IntValue;
            }
            for(int idx=0, length=(24/refreshHourTermValue); idx < length; ++idx)
            {
                string __notifyID = string.Format("{0}_{1:00}", _notifyID, idx);
                NPBinding.NotificationService.CancelLocalNotification(__notifyID);
            }
        }

        //====================================================================
        // 성흔진화 제작완료 알림
        //====================================================================
        public static void Receive_CrestFormChangeComplete()
        {
            int _notifyID = 10021;
            // 알림 타이틀, 내용 문구
            if (NxSingleton<HHArchetypeDataManager>.instance != null)
            {
                cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData(NotifyID_CrestFormChangeComplete);
                if (gameFixedData != null)
                    _notifyID = gameFixedData.IntValue;
            }
            var notifyTitle     = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText(string.Format("NOTIFY_{0}_TITLE", _notifyID));
            var notifyDesc      = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText(string.Format("NOTIFY_{0}_DESC", _notifyID));
            if (notifyTitle == null || notifyDesc == null)
                return;
            // 남은시간 구하기
            NPBinding.NotificationService.CancelLocalNotification(_notifyID.ToString());
            TimeSpan remainTime = CrestFormChangeComplete_EarlyTime();
            if (remainTime.TotalSeconds <= 1)
                return;
#if UNITY_EDITOR
            Debug.Log("Receive_CrestFormChangeComplete _fireDateTime : " + (DateTime.Now + remainTime).ToString());
#endif
            // 전송
            CrossPlatformNotification notification = CreateNotification(
                _notifyID.ToString(),
                notifyTitle.TextValue,
                notifyDesc.TextValue,
                (long)remainTime.TotalSeconds
            );
            NPBinding.NotificationService.ScheduleLocalNotification( notification );
        }
        private static TimeSpan CrestFormChangeComplete_EarlyTime()
        {
            TimeSpan chooseRemainTime = new TimeSpan();
            try
            {
                // 진화가 가장 빨리 완료되는 시간 체크
                if (NxSingleton<HHNetworkPlayer>.instance != null)
                {
                    for(int idx=0, length=NxSingleton<HHNetworkPlayer>.instance.FormChangeProgressInfo.Count; idx < length; ++idx)
                    {
                        DateTime formChageTime = DateTime.UtcNow;
                        if (DateTime.TryParse(NxSingleton<HHNetworkPlayer>.instance.FormChangeProgressInfo[idx].EndTime, out formChageTime))
                        {
                            TimeSpan remainTime = formChageTime-DateTime.UtcNow;
                            if (remainTime.TotalMilliseconds > 0 &&
                                (chooseRemainTime.TotalMilliseconds <= 0 || chooseRemainTime.TotalMilliseconds >= remainTime.TotalMilliseconds))
                                chooseRemainTime = remainTime;
                        }
                    }
                }
            }catch(Exception)
            {
            }
            return chooseRemainTime;
        }
        public static void Unreceived_CrestFormChangeComplete()
        {
            int _notifyID = 10021;
            if (NxSingleton<HHArchetypeDataManager>.instance != null)
            {
                cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData(NotifyID_CrestFormChangeComplete);
                if (gameFixedData != null)
                    _notifyID = gameFixedData.IntValue;
            }
            NPBinding.NotificationService.CancelLocalNotification(_notifyID.ToString());
        }

        private static CrossPlatformNotification CreateNotification(string ID, string title, string description, long _fireAfterSec)
        {
            return CreateNotification(ID, title, description, _fireAfterSec, eNotificationRepeatInterval.NONE);
        }
        private static CrossPlatformNotification CreateNotification(string ID, string title, string description, long _fireAfterSec, eNotificationRepeatInterval _repeatInterval)
        {
            IDictionary _customData = new Dictionary< string, string >();
            _customData["LocalNotifyID"] = ID;
            _customData["np-notification-identifier"] = ID;

            CrossPlatformNotification.iOSSpecificProperties iosProp            = new CrossPlatformNotification.iOSSpecificProperties();
                                                            iosProp.HasAction  = true;
                                                            iosProp.AlertAction= title;

            
            CrossPlatformNotification.AndroidSpecificProperties androidProp = new CrossPlatformNotification.AndroidSpecificProperties();
                                                                androidProp.ContentTitle = title;
                                                                androidProp.TickerText   = description;
                                                                androidProp.LargeIcon    = "NativePlugins.png";
#if UNITY_EDITOR
            Debug.Log("LocalNotification : " + ID + " Fire_ax : " + _fireAfterSec.ToString() + "(" + DateTime.Now.AddSeconds((double)_fireAfterSec) + ")");
#endif
            return new CrossPlatformNotification
            {
                AlertBody       = description,
                FireDate        = DateTime.Now.AddSeconds((double)_fireAfterSec),
                RepeatInterval  = _repeatInterval,
                UserInfo        = _customData,
                SoundName       = "Notification.mp3",

                // iOS properties
                iOSProperties = iosProp,

                // Android Properties
                AndroidProperties = androidProp
            };
        }
        private static CrossPlatformNotification CreateNotification(string ID, string title, string description, DateTime _fireDateTime)
        {
            return CreateNotification(ID, title, description, _fireDateTime, eNotificationRepeatInterval.NONE);
        }
        private static CrossPlatformNotification CreateNotification(string ID, string title, string description, DateTime _fireDateTime, eNotificationRepeatInterval _repeatInterval)
        {
            IDictionary _customData = new Dictionary< string, string >();
            _customData["LocalNotifyID"] = ID;
            _customData["np-notification-identifier"] = ID;

            CrossPlatformNotification.iOSSpecificProperties iosProp             = new CrossPlatformNotification.iOSSpecificProperties();
                                                            iosProp.HasAction   = true;
                                                            iosProp.AlertAction = title;
                                                            
            CrossPlatformNotification.AndroidSpecificProperties androidProp = new CrossPlatformNotification.AndroidSpecificProperties();
                                                                androidProp.ContentTitle = title;
                                                                androidProp.TickerText   = description;
                                                                androidProp.LargeIcon    = "NativePlugins.png";
            CrossPlatformNotification returnValue = new CrossPlatformNotification();
            returnValue.AlertBody     = description;
            if (_fireDateTime.Kind == DateTimeKind.Utc)
                returnValue.FireDate  = _fireDateTime.ToLocalTime();
            else
                returnValue.FireDate  = _fireDateTime;
            returnValue.RepeatInterval= _repeatInterval;
            returnValue.UserInfo      = _customData;
            returnValue.SoundName     = "Notification.mp3";

            // iOS properties
            returnValue.iOSProperties = iosProp;

            // Android Properties
            returnValue.AndroidProperties = androidProp;

#if UNITY_EDITOR
            Debug.Log("LocalNotification : " + ID + " Fire : " + returnValue.FireDate.ToString());
#endif
            return returnValue;
        }

        

        public enum NotificationExecuteMode
        {
            Inexact = 0,                    // 정시성이 보장되지 않음 AlarmManager_ExactSet
            Exact,                          // 정시성 보장 AlarmManager_ExactSet
            ExactAndAllowWhileIdle,         // 정시성 보장 AlarmManager_ExactSetAndAllowWhileIdle
        }
    }
}
