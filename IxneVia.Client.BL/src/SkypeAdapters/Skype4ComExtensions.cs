/*
 * Extension methods on the Skype COM object that build Skype API command strings, send them, and
 * manage calls. Most text commands go through SendCommandText, which pairs a command with the
 * reply text it expects, sends it with the object's Timeout and sends once more if the first
 * attempt throws. PutEntireConfOnHold returns the calls it held, in the form ResumeCalls takes
 * back, and JoinToRestOfCallers joins a placed call with others. Waiting for hold and resume is
 * done by polling call status every 50 ms until the object's Timeout passes.
 */
using System;
using System.Windows;
using SKYPE4COMLib;
using System.Collections.Generic;
using System.Threading;
using IxneVia.Client.CommonUtils.Logging;



namespace IxneVia.Client.BL.SkypeAdapters
{
    /// <summary>
    ///     Class that adds specific functionality to the ISKype interface
    /// </summary>
    public static class Skype4ComExtensions
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Also the number of handle slots PlaceCall fills; handles beyond this count are dropped.
        /// </summary>
        public const int k_MaxNumOfSimultaneousCalls = 4;
        /// <summary>
        /// Read by SendCommandText to decide whether a failed send is repeated once.
        /// </summary>
        private const bool k_RetryTimedOutCommandSending = true;

        /// <summary>
        /// builds the skype participant collection of a call
        /// </summary>
        /// <param name="i_SkypeComObj"></param>
        /// <param name="i_Call"></param>
        /// <returns></returns>
        public static ParticipantCollection getParticipantCollectionOfCall(this ISkype i_SkypeComObj, ICall i_Call, int participantsAmount)
        {
            ParticipantCollection collection = new ParticipantCollectionClass();
          
            for (int i = 0; i <= participantsAmount; i++)
            {
                // For call 12 and index 0 this sends "GET CALL 12 CONF_PARTICIPANT 0" and awaits
                // "CALL 12 CONF_PARTICIPANT 0"; indices run from 0 to participantsAmount
                // inclusive.
                string commandText = string.Format("GET CALL {0} CONF_PARTICIPANT {1}", i_Call.Id,i);

                string expectedText = string.Format("CALL {0} CONF_PARTICIPANT {1}", i_Call.Id, i);

                i_SkypeComObj.SendCommandText(commandText, expectedText);

            }
            return collection;
        }
        
        public static void SetChatTopic(this ISkype i_SkypeComObj, string i_ChatRoomName, string i_Topic)
        {
            // The topic is wrapped in angle brackets, and the awaited reply uses TOPIC rather than
            // SETTOPIC, as in "CHAT name TOPIC <topic>".
            string commandText = string.Format("ALTER CHAT {0} SETTOPIC <{1}>", i_ChatRoomName, i_Topic);
            string expectedText = string.Format("CHAT {0} TOPIC <{1}>", i_ChatRoomName, i_Topic);

            s_Logger.LogVerbose("ALTER CHAT {0} TOPIC <{1}>", i_ChatRoomName, i_Topic);

            i_SkypeComObj.SendCommandText(commandText, expectedText);
        }


        /// <summary>
        /// Places call, ready to use invoke not necessary 
        /// </summary>
        /// <param name="i_SkypeHandles"></param>
        /// <returns></returns>
        public static ICall PlaceCall(this ISkype i_SkypeComObj , string[] i_SkypeHandles)
        {
            // Four slots because the COM PlaceCall takes four targets; slots without a handle stay
            // empty strings. With handles {"a","b"} the loop runs i = 1 and 2, and the call gets
            // "a", "b", "", "".
            string[] handles = new string[] { "", "", "", "" };
            for (int i = 1; i <= Math.Min(k_MaxNumOfSimultaneousCalls, i_SkypeHandles.Length); i++) 
            {
                    handles[i-1] = i_SkypeHandles[i-1];
            }
            ICall placedCall = i_SkypeComObj.PlaceCall(handles[0], handles[1], handles[2],handles[3]);
            return placedCall;

        }


        public static List<ICall> PutEntireConfOnHold(this ISkype i_SkypeComObj)
        {
            List<ICall> callsOnHold = new List<ICall>();
            
            try
            {
                // Only calls in progress are held and returned, so calls in any other state are
                // neither held here nor later resumed by ResumeCalls.
                foreach (Call conversationCall in i_SkypeComObj.ActiveCalls)
                {
                    if ((conversationCall).Status == TCallStatus.clsInProgress)
                    {
                        conversationCall.Hold();
                        callsOnHold.Add(conversationCall);
                    }
                }

                // This polls until every call reports clsLocalHold, giving up once the Skype
                // command timeout has passed.
                bool allCallsOnHold = false;
                // Timeout is used as milliseconds; once it passes, the method returns even if some
                // calls do not yet report local hold.
                DateTime holdDeadline = DateTime.Now.AddMilliseconds(i_SkypeComObj.Timeout);
                while (allCallsOnHold == false && DateTime.Now < holdDeadline)
                {
                    allCallsOnHold = true;
                    foreach(Call call in callsOnHold)
                    {
                        if (call.Status != TCallStatus.clsLocalHold)
                        {
                            allCallsOnHold = false;
                        }
                    }
                    if (allCallsOnHold == false)
                    {
                        Thread.Sleep(50);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, and the calls held before the failure are
                // still returned.
                s_Logger.HandleCatch(ex, "Unable to place existing calls onHold", false);
            }

            return callsOnHold;
        }

        public static void ResumeCalls(this ISkype i_SkypeComObj, List<ICall> i_CallsOnHold)
        {
            foreach (Call call in i_CallsOnHold)
            {
                // Calls no longer in local hold, for instance ended ones, are skipped; a failed
                // Resume is logged and the loop goes on.
                if (call.Status == TCallStatus.clsLocalHold)
                {
                    try
                    {
                        call.Resume();

                    }
                    catch(Exception e)
                    {
                        //if the call was ended
                        s_Logger.HandleCatch(e, "Unable to resume call " + call.PartnerDisplayName + " - Exception Source: " + e.Source + " - Exception Message: " + e.Message + "\r\n", false);
                    }
                }
            }

            // This polls until no call is still in clsLocalHold, giving up once the Skype
            // command timeout has passed.
            bool allCallsResumed = false;
            // Same polling scheme as PutEntireConfOnHold: the method returns after Timeout
            // milliseconds even if some calls still report local hold.
            DateTime resumeDeadline = DateTime.Now.AddMilliseconds(i_SkypeComObj.Timeout);
            while (allCallsResumed == false && DateTime.Now < resumeDeadline)
            {
                allCallsResumed = true;
                foreach (Call call in i_CallsOnHold)
                {
                    if (call.Status == TCallStatus.clsLocalHold)
                    {
                        allCallsResumed = false;
                    }
                }
                if (allCallsResumed == false)
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Join a call with all other CREATOR calls
        /// </summary>
        /// <param name="i_SkypeComObj"></param>
        /// <param name="i_PlacedCall"></param>
        /// <param name="i_Calls"></param>
        public static void JoinToRestOfCallers(this ISkype i_SkypeComObj, ICall i_PlacedCall, List<ICall> i_Calls)
        {
            // The loop stops after the first Join that does not throw. When Join throws, a second
            // attempt is queued through BeginInvoke and runs on another thread after 400 ms, while
            // this loop logs the error and moves on to the next call.
            foreach (Call call in i_Calls)
            {
                s_Logger.LogInfo("Call: " + call.Id + " with " +  call.PartnerHandle + " Joined with call: " + i_PlacedCall.Id + " with " + i_PlacedCall.PartnerHandle);
                // The placed call itself may be in the list and is skipped.
                if (call.Id != i_PlacedCall.Id)
                {
                    try
                    {
                        Thread.Sleep(50);
                        s_Logger.LogInfo("Joinin call " + call.PartnerDisplayName + " with " + i_PlacedCall.PartnerDisplayName);
                        i_PlacedCall.Join(call.Id);
                        break;
                    }
                    catch (Exception exc)
                    {
                        Action JoinWithSecondTry = new Action(
                        delegate
                        {
                            try
                            {
                                Thread.Sleep(400);
                                s_Logger.LogInfo("Joinin call " + call.PartnerDisplayName + " with " + i_PlacedCall.PartnerDisplayName + " for the second time");
                                i_PlacedCall.Join(call.Id);
                            }
                            catch (Exception e)
                            {
                                s_Logger.HandleCatch(e, "Unable to join call " + call.PartnerDisplayName + " with " + i_PlacedCall.PartnerDisplayName, false);
                            }
                        });
                        JoinWithSecondTry.BeginInvoke(null, null);
                        s_Logger.HandleCatch(exc, "Unable to join call " + call.PartnerDisplayName + " with " + i_PlacedCall.PartnerDisplayName, false);
                    }
                }

            }
        }


        /// <summary>
        /// Used in skype chat
        /// </summary>
        /// <param name="i_HandleList">list of handles as strings</param>
        /// <returns>Returns usercollection based on the handle list supplied</returns>
        public static UserCollection CreateUsersFromHandleList(this ISkype i_SkypeComObj, string[] i_HandleList)
        {
            // Creates the UserCollection from Handle string List
            UserCollection usersColl = new UserCollectionClass();
            // One user per handle, looked up through the User indexer, in the order the handles
            // are given.
            foreach (string userHandle in i_HandleList)
            {
                usersColl.Add(i_SkypeComObj.User[userHandle]);
            }

            return usersColl;
        }

        public static IGroup GetGroupByType(this ISkype i_SkypeComObj, TGroupType i_GroupType)
        {

            IGroup groupToReturn = null;

            // Returns the first group of the requested type, or null when none matches.
            foreach (IGroup group in i_SkypeComObj.Groups)
            {
                if (group.Type == i_GroupType)
                {
                    groupToReturn = group;
                    break;
                }
            }

            return groupToReturn;
        }

        /// <summary>
        /// sends skype API command to skype client
        /// </summary>
        /// <param name="i_CommandText"></param>
        /// <param name="i_ExpectedText"></param>
        public static void SendCommandText(this ISkype i_SkypeComObj, string i_CommandText, string i_ExpectedText)
        {
            Command commandSent = new CommandClass();
            try
            {
                // If setting up the command throws, the error is logged and the partly set command
                // is still sent below.
                commandSent.Command = i_CommandText;
                commandSent.Expected = i_ExpectedText;
                commandSent.Blocking = false;
                commandSent.Timeout = i_SkypeComObj.Timeout;
            }
            catch(Exception exc)
            {
                s_Logger.HandleCatch(exc, "Send Command Setup Failed", false);
            }
            try
            {
                i_SkypeComObj.SendCommand(commandSent);
            }
            catch (Exception exc)
            {
                // With this constant true, a failed send is repeated once with the same command. A
                // second failure is only logged, so callers never get an exception from sending.
                if (k_RetryTimedOutCommandSending == true)
                {
                    try
                    {
                        s_Logger.LogInfo("Send Command Failed, Trying Again\r\n");
                        i_SkypeComObj.SendCommand(commandSent);
                    }
                    catch(Exception e)
                    {
                        s_Logger.HandleCatch(e, "Send Command Failed, Stopped Retrying", false);
                    }
                }
                else
                {
                    s_Logger.HandleCatch(exc, "Send Command Failed, No Retry", false);
                }
            }
        }

        /// <summary>
        /// sends skype api command to get the requested avatar and save it locally
        /// </summary>
        /// <param name="i_SkypeHandle"></param>
        /// <param name="i_AvatarFullPath"></param>
        public static void GetAvatar(this ISkype i_SkypeComObj, string i_SkypeHandle, string i_AvatarFullPath)
        {
            string commandText = string.Format("GET USER {0} AVATAR 1 {1}", i_SkypeHandle, i_AvatarFullPath);
            string expectedText = string.Format("USER {0} AVATAR 1 {1}", i_SkypeHandle, i_AvatarFullPath);
            i_SkypeComObj.SendCommandText(commandText, expectedText);
        }

        public static void AuthorizeBuddy(this ISkype i_SkypeComObj, string i_SkypeHandle)
        {
            string commandText = string.Format("SET USER {0} ISAUTHORIZED TRUE",i_SkypeHandle);
            // The awaited reply is only the handle itself, not a full USER line; DenyBuddy does
            // the same.
            string expectedText = string.Format("{0}", i_SkypeHandle);
            i_SkypeComObj.SendCommandText(commandText,expectedText);
        }

        public static void DenyBuddy(this ISkype i_SkypeComObj, string i_SkypeHandle)
        {
            string commandText = string.Format("SET USER {0} ISAUTHORIZED FALSE",i_SkypeHandle);
            string expectedText = string.Format("{0}",i_SkypeHandle);
            i_SkypeComObj.SendCommandText(commandText,expectedText);
        }

        public static void SendFriendshipRequest(this ISkype i_SkypeComObj, string i_SkypeHandle, string i_PersonalMessage)
        {
            // The personal message follows BUDDYSTATUS 2 in the command, but the awaited reply
            // leaves it out.
            string commandText = string.Format("SET USER {0} BUDDYSTATUS 2 {1}", i_SkypeHandle, i_PersonalMessage);
            string expectedText = string.Format("USER {0} BUDDYSTATUS 2",i_SkypeHandle);
            i_SkypeComObj.SendCommandText(commandText,expectedText);
        }

        public static void SetSilentMode(this ISkype i_SkypeComObj, string i_SilentMode)
        {
            string commandText = string.Format("SET SILENT_MODE {0}", i_SilentMode);
            string expectedText = string.Format("SILENT_MODE {0}", i_SilentMode);
            i_SkypeComObj.SendCommandText(commandText,expectedText);
        }
    }
}
