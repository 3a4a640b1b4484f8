/*
 * Declares the managed side of an unmanaged interface: error codes, numeric property IDs, result
 * structs, cdecl callback delegates, and a helper that reads zero-terminated byte buffers.
 * TS3ClientEventCallbackFunctions holds one delegate per function-pointer slot, and its sequential
 * layout fixes the position of each slot. The TS3FRP_* result structs carry raw values or
 * pointers. Their string and array properties convert the memory they point to when read, and the
 * UTF-8 ones do so through MarshalPtrToByteArray. The only state kept is each struct's own cached
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace IxneVia.Client.BL.TeamSpeakAdapters
{
    /// <summary>
    /// Holds the interop declarations as nested types and constants. It has no instance state, and
    /// its one method is static, so nothing here needs an instance.
    /// </summary>
    public class ControllDllWrapper
    {
        //
        // Summary:
        //     Return value to signal successful API call, no error
        public const uint ERROR_ok = 0u;
        //
        // Summary:
        //     Error code: invalid client ID used (wrong server connection handler).
        public const uint ERROR_client_invalid_id = 512u;
        /// <summary>
        /// Backed by uint so a raw result can be cast straight to a member. The values are
        /// consecutive up to ERROR_capi_invalid_param, and the two parse errors begin a separate
        /// run 256 above ERROR_capi_exec_error. A value outside these members still casts without
        /// error but matches no name.
        /// </summary>
        public enum eClientCAPIErrors : uint
        {
            //
            // Summary:
            //     Represents the enum value for ERROR_ok.
            ERROR_ok = 0u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_exec_error.
            ERROR_capi_exec_error = 4294901760u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_wait_timeout.
            ERROR_capi_wait_timeout = 4294901761u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_wait_error.
            ERROR_capi_wait_error = 4294901762u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_not_found.
            ERROR_capi_not_found = 4294901763u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_os_error.
            ERROR_capi_os_error = 4294901764u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_buffer_too_small.
            ERROR_capi_buffer_too_small = 4294901765u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_clientplugin_not_running.
            ERROR_capi_clientplugin_not_running = 4294901766u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_clientplugin_busy.
            ERROR_capi_clientplugin_busy = 4294901767u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_unknown.
            ERROR_capi_unknown = 4294901768u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_connect_error.
            ERROR_capi_connect_error = 4294901769u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_invalid_version.
            ERROR_capi_invalid_version = 4294901770u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_out_of_memory.
            ERROR_capi_out_of_memory = 4294901771u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_sync_async_mixing.
            ERROR_capi_sync_async_mixing = 4294901772u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_connection_lost.
            ERROR_capi_connection_lost = 4294901773u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_invalid_state.
            ERROR_capi_invalid_state = 4294901774u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_invalid_param.
            ERROR_capi_invalid_param = 4294901775u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_parse_error.
            ERROR_capi_parse_error = 4294902016u,
            //
            // Summary:
            //     Represents the enum value for ERROR_capi_parse_param_missing.
            ERROR_capi_parse_param_missing = 4294902017u
        }
        /// <summary>
        /// Members are numbered implicitly from 0, so CHANNEL_NAME is 0 and CHANNEL_ENDMARKER is
        /// 15. Inserting or reordering a member renumbers every later ID.
        /// </summary>
        public enum ChannelProperties : uint
        {
            CHANNEL_NAME,
            CHANNEL_TOPIC,
            CHANNEL_DESCRIPTION,
            CHANNEL_PASSWORD,
            CHANNEL_CODEC,
            CHANNEL_CODEC_QUALITY,
            CHANNEL_MAXCLIENTS,
            CHANNEL_MAXFAMILYCLIENTS,
            CHANNEL_ORDER,
            CHANNEL_FLAG_PERMANENT,
            CHANNEL_FLAG_SEMI_PERMANENT,
            CHANNEL_FLAG_DEFAULT,
            CHANNEL_FLAG_PASSWORD,
            CHANNEL_CODEC_LATENCY_FACTOR,
            CHANNEL_CODEC_IS_UNENCRYPTED,
            CHANNEL_ENDMARKER
        }

        /// <summary>
        /// Implicit numbering puts CLIENT_UNIQUE_IDENTIFIER at 0 and CLIENT_ENDMARKER at 19.
        /// ClientPropertiesRare continues from that same value.
        /// </summary>
        public enum ClientProperties : uint
        {
            CLIENT_UNIQUE_IDENTIFIER,
            CLIENT_NICKNAME,
            CLIENT_VERSION,
            CLIENT_PLATFORM,
            CLIENT_FLAG_TALKING,
            CLIENT_INPUT_MUTED,
            CLIENT_OUTPUT_MUTED,
            CLIENT_OUTPUTONLY_MUTED,
            CLIENT_INPUT_HARDWARE,
            CLIENT_OUTPUT_HARDWARE,
            CLIENT_INPUT_DEACTIVATED,
            CLIENT_IDLE_TIME,
            CLIENT_DEFAULT_CHANNEL,
            CLIENT_DEFAULT_CHANNEL_PASSWORD,
            CLIENT_SERVER_PASSWORD,
            CLIENT_META_DATA,
            CLIENT_IS_MUTED,
            CLIENT_IS_RECORDING,
            CLIENT_VOLUME_MODIFICATOR,
            CLIENT_ENDMARKER
        }

        /// <summary>
        /// Starts at 19, the value of ClientProperties.CLIENT_ENDMARKER, so these IDs carry on the
        /// client numbering. CLIENT_DUMMY_1 is 19, CLIENT_KEY_OFFSET is 28 and CLIENT_LOGIN_NAME is
        /// 30. Changing the start value shifts every ID in the enum.
        /// </summary>
        public enum ClientPropertiesRare : uint
        {
            CLIENT_DUMMY_1 = 19u,
            CLIENT_DUMMY_2,
            CLIENT_DUMMY_3,
            CLIENT_DUMMY_4,
            CLIENT_DUMMY_5,
            CLIENT_DUMMY_6,
            CLIENT_DUMMY_7,
            CLIENT_DUMMY_8,
            CLIENT_DUMMY_9,
            CLIENT_KEY_OFFSET,
            CLIENT_LAST_VAR_REQUEST,
            CLIENT_LOGIN_NAME,
            CLIENT_LOGIN_PASSWORD,
            CLIENT_DATABASE_ID,
            CLIENT_CHANNEL_GROUP_ID,
            CLIENT_SERVERGROUPS,
            CLIENT_CREATED,
            CLIENT_LASTCONNECTED,
            CLIENT_TOTALCONNECTIONS,
            CLIENT_AWAY,
            CLIENT_AWAY_MESSAGE,
            CLIENT_TYPE,
            CLIENT_FLAG_AVATAR,
            CLIENT_TALK_POWER,
            CLIENT_TALK_REQUEST,
            CLIENT_TALK_REQUEST_MSG,
            CLIENT_DESCRIPTION,
            CLIENT_IS_TALKER,
            CLIENT_MONTH_BYTES_UPLOADED,
            CLIENT_MONTH_BYTES_DOWNLOADED,
            CLIENT_TOTAL_BYTES_UPLOADED,
            CLIENT_TOTAL_BYTES_DOWNLOADED,
            CLIENT_IS_PRIORITY_SPEAKER,
            CLIENT_UNREAD_MESSAGES,
            CLIENT_NICKNAME_PHONETIC,
            CLIENT_NEEDED_SERVERQUERY_VIEW_POWER,
            CLIENT_DEFAULT_TOKEN,
            CLIENT_ICON_ID,
            CLIENT_IS_CHANNEL_COMMANDER,
            CLIENT_COUNTRY,
            CLIENT_CHANNEL_GROUP_INHERITED_CHANNEL_ID,
            CLIENT_ENDMARKER_RARE
        }

        /// <summary>
        /// Underlying type is int, numbered 0 to 4. The newStatus argument of
        /// onConnectStatusChangeEvent is marshalled as this type, so the order must stay as it is.
        /// </summary>
        public enum ConnectStatus
        {
            STATUS_DISCONNECTED,
            STATUS_CONNECTING,
            STATUS_CONNECTED,
            STATUS_CONNECTION_ESTABLISHING,
            STATUS_CONNECTION_ESTABLISHED
        }

        /// <summary>
        /// Fields are marshalled in declaration order, one function pointer each. The a-numbered
        /// dummyDelegate slots hold the positions between the named callbacks. Removing, adding or
        /// reordering any field moves every later callback to a different slot. The interop
        /// marshaller does not keep these delegates alive for unmanaged callers, so whoever fills
        /// the struct must hold references for as long as callbacks can arrive.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TS3ClientEventCallbackFunctions
        {
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onConnectStatusChangeEvent onConnectStatusChangeEvent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onNewChannelEvent onNewChannelEvent;

            /// <summary>
            /// A placeholder slot typed as a parameterless delegate. Its only role here is to keep
            /// the onUpdateChannelEvent field in the sixth position.
            /// </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a3;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a4;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a5;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onUpdateChannelEvent onUpdateChannelEvent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a7;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onUpdateClientEvent onUpdateClientEvent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onClientMoveEvent onClientMoveEvent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onClientMoveSubscriptionEvent onClientMoveSubscriptionEvent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a11;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onClientMoveMovedEvent onClientMoveMovedEvent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onClientKickFromChannelEvent onClientKickFromChannelEvent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onClientKickFromServerEvent onClientKickFromServerEvent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a15;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a16;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a17;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a18;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a19;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onTextMessageEvent onTextMessageEvent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onTalkStatusChangeEvent onTalkStatusChangeEvent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a22;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a23;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a24;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a25;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a26;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a27;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a28;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a29;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onClientPokeEvent onClientPokeEvent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onClientSelfVariableUpdateEvent onClientSelfVariableUpdateEvent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a32;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a33;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a34;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a35;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a36;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a37;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a38;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a39;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a40;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a41;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a42;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public dummyDelegate a43;

            /// <summary>
            /// The last field of the struct, the 44th in declaration order. Any field added before
            /// it changes its position.
            /// </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public onCurrentServerConnectionChanged onCurrentServerConnectionChanged;
        }

        /// <summary>
        /// itemCount and itemsPtr are written by the unmanaged side. m_Items is a managed cache
        /// that fills only when items is first read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TS3FRP_getchannelclientlist
        {
            public int itemCount;

            public IntPtr itemsPtr;

            private short[] m_Items;

            /// <summary>
            /// Copies itemCount 16-bit values from itemsPtr on first access and then returns the
            /// cached array. For example, an itemCount of 3 copies 6 bytes into a three-element
            /// array. An itemCount of 0 gives an empty array, and itemsPtr is not read.
            /// </summary>
            public short[] items
            {
                get
                {
                    if (m_Items == null)
                    {
                        m_Items = new short[itemCount];
                        // The copy reads exactly itemCount elements. itemsPtr must point to at
                        // least that many shorts at the time of first access.
                        Marshal.Copy(itemsPtr, m_Items, 0, itemCount);
                    }

                    return m_Items;
                }
            }
        }

        /// <summary>
        /// Both fields use the default string marshalling for struct members, not the UTF-8
        /// decoding the other result structs perform.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TS3FRP_getchannelconnectinfo
        {
            public string path;

            public string password;
        }

        /// <summary>
        /// A single 64-bit result value read directly from the struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TS3FRP_getchannelofclient
        {
            public ulong value;
        }

        /// <summary>
        /// A single 16-bit result, the same width as the clientID parameters of the callbacks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TS3FRP_getclientid
        {
            public ushort value;
        }

        /// <summary>
        /// name points to a zero-terminated UTF-8 buffer, and valueAsUTF8String decodes it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TS3FRP_getclientdisplayname
        {
            public IntPtr name;

            private String m_valueAsUTF8String;

            /// <summary>
            /// Reads bytes up to the first zero with MarshalPtrToByteArray and decodes them as
            /// UTF-8. For example, the bytes C3 A9 00 give the one-character string "é".
            /// </summary>
            public string valueAsUTF8String
            {
                get
                {
                    // The cache test is IsNullOrEmpty, so a name that decodes to an empty string
                    // is read from the pointer again on every access.
                    if (string.IsNullOrEmpty(m_valueAsUTF8String))
                    {
                        m_valueAsUTF8String = Encoding.UTF8.GetString(MarshalPtrToByteArray(name).ToArray());
                    }

                    return m_valueAsUTF8String;
                }
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TS3FRP_getclientselfvariableasint
        {
            /// <summary>
            /// A single int result with no conversion.
            /// </summary>
            public int value;
        }

        /// <summary>
        /// value is one pointer to a zero-terminated string. It has two readers that can return
        /// different text for non-ASCII bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TS3FRP_getclientvariableasstring
        {
            public IntPtr value;

            private String m_valueAsUTF8String;

            /// <summary>
            /// Converts through the system ANSI code page on every read and caches nothing.
            /// Non-ASCII UTF-8 bytes can therefore come out differently than from
            /// valueAsUTF8String.
            /// </summary>
            public string valueAsString
            {
                get
                {
                    return Marshal.PtrToStringAnsi(value);
                }
            }

            /// <summary>
            /// Decodes the bytes before the terminator as UTF-8 and caches the result. An empty
            /// result is not kept, so the next read decodes again.
            /// </summary>
            public string valueAsUTF8String
            {
                get
                {
                    if(string.IsNullOrEmpty(m_valueAsUTF8String))
                    {
                        m_valueAsUTF8String = Encoding.UTF8.GetString(MarshalPtrToByteArray(value).ToArray());
                    }

                    return m_valueAsUTF8String; 
                }
            }
            
        }

        /// <summary>
        /// Same shape and conversions as TS3FRP_getclientvariableasstring, with an ANSI reader and
        /// a cached UTF-8 reader over one pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TS3FRP_getchannelvariableasstring
        {
            public IntPtr value;

            private String m_valueAsUTF8String;

            public string valueAsString
            {
                get
                {
                    return Marshal.PtrToStringAnsi(value);
                }
            }

            public string valueAsUTF8String
            {
                get
                {
                    if (string.IsNullOrEmpty(m_valueAsUTF8String))
                    {
                        m_valueAsUTF8String = Encoding.UTF8.GetString(MarshalPtrToByteArray(value).ToArray());
                    }

                    return m_valueAsUTF8String;
                }
            }

        }

        /// <summary>
        /// A raw int. Cast it to ConnectStatus to compare it with that enum's members.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TS3FRP_getconnectionstatus
        {
            public int value;
        }

        /// <summary>
        /// Holds a 64-bit handler ID, the same width as the serverConnectionHandlerID parameter of
        /// every callback.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TS3FRP_getcurrentserverconnectionhandlerid
        {
            public ulong scHandlerID;
        }

        /// <summary>
        /// The fields keep the layout of three values in order: host, password, port. Their private
        /// access does not change how they are marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TS3FRP_getserverconnectinfo
        {
            private string host;

            private string password;

            private ushort port;
        }

        /// <summary>
        /// A single int result with no conversion.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TS3FRP_getservervariableasint
        {
            public int value;
        }

        /// <summary>
        /// Numbered implicitly from 0, so VIRTUALSERVER_ENDMARKER is 12.
        /// eVirtualServerPropertiesRare continues from that value.
        /// </summary>
        public enum VirtualServerProperties : uint
        {
            VIRTUALSERVER_UNIQUE_IDENTIFIER,
            VIRTUALSERVER_NAME,
            VIRTUALSERVER_WELCOMEMESSAGE,
            VIRTUALSERVER_PLATFORM,
            VIRTUALSERVER_VERSION,
            VIRTUALSERVER_MAXCLIENTS,
            VIRTUALSERVER_PASSWORD,
            VIRTUALSERVER_CLIENTS_ONLINE,
            VIRTUALSERVER_CHANNELS_ONLINE,
            VIRTUALSERVER_CREATED,
            VIRTUALSERVER_UPTIME,
            VIRTUALSERVER_CODEC_ENCRYPTION_MODE,
            VIRTUALSERVER_ENDMARKER
        }

        /// <summary>
        /// Starts at 12, matching VirtualServerProperties.VIRTUALSERVER_ENDMARKER.
        /// VIRTUALSERVER_DUMMY_0 is 12 and VIRTUALSERVER_KEYPAIR is 21, and each later member adds
        /// one.
        /// </summary>
        public enum eVirtualServerPropertiesRare : uint
        {
            VIRTUALSERVER_DUMMY_0 = 12u,
            VIRTUALSERVER_DUMMY_1,
            VIRTUALSERVER_DUMMY_2,
            VIRTUALSERVER_DUMMY_3,
            VIRTUALSERVER_DUMMY_4,
            VIRTUALSERVER_DUMMY_5,
            VIRTUALSERVER_DUMMY_6,
            VIRTUALSERVER_DUMMY_7,
            VIRTUALSERVER_DUMMY_8,
            VIRTUALSERVER_KEYPAIR,
            VIRTUALSERVER_HOSTMESSAGE,
            VIRTUALSERVER_HOSTMESSAGE_MODE,
            VIRTUALSERVER_FILEBASE,
            VIRTUALSERVER_DEFAULT_SERVER_GROUP,
            VIRTUALSERVER_DEFAULT_CHANNEL_GROUP,
            VIRTUALSERVER_FLAG_PASSWORD,
            VIRTUALSERVER_DEFAULT_CHANNEL_ADMIN_GROUP,
            VIRTUALSERVER_MAX_DOWNLOAD_TOTAL_BANDWIDTH,
            VIRTUALSERVER_MAX_UPLOAD_TOTAL_BANDWIDTH,
            VIRTUALSERVER_HOSTBANNER_URL,
            VIRTUALSERVER_HOSTBANNER_GFX_URL,
            VIRTUALSERVER_HOSTBANNER_GFX_INTERVAL,
            VIRTUALSERVER_COMPLAIN_AUTOBAN_COUNT,
            VIRTUALSERVER_COMPLAIN_AUTOBAN_TIME,
            VIRTUALSERVER_COMPLAIN_REMOVE_TIME,
            VIRTUALSERVER_MIN_CLIENTS_IN_CHANNEL_BEFORE_FORCED_SILENCE,
            VIRTUALSERVER_PRIORITY_SPEAKER_DIMM_MODIFICATOR,
            VIRTUALSERVER_ID,
            VIRTUALSERVER_ANTIFLOOD_POINTS_TICK_REDUCE,
            VIRTUALSERVER_ANTIFLOOD_POINTS_NEEDED_COMMAND_BLOCK,
            VIRTUALSERVER_ANTIFLOOD_POINTS_NEEDED_IP_BLOCK,
            VIRTUALSERVER_CLIENT_CONNECTIONS,
            VIRTUALSERVER_QUERY_CLIENT_CONNECTIONS,
            VIRTUALSERVER_HOSTBUTTON_TOOLTIP,
            VIRTUALSERVER_HOSTBUTTON_URL,
            VIRTUALSERVER_HOSTBUTTON_GFX_URL,
            VIRTUALSERVER_QUERYCLIENTS_ONLINE,
            VIRTUALSERVER_DOWNLOAD_QUOTA,
            VIRTUALSERVER_UPLOAD_QUOTA,
            VIRTUALSERVER_MONTH_BYTES_DOWNLOADED,
            VIRTUALSERVER_MONTH_BYTES_UPLOADED,
            VIRTUALSERVER_TOTAL_BYTES_DOWNLOADED,
            VIRTUALSERVER_TOTAL_BYTES_UPLOADED,
            VIRTUALSERVER_PORT,
            VIRTUALSERVER_AUTOSTART,
            VIRTUALSERVER_MACHINE_ID,
            VIRTUALSERVER_NEEDED_IDENTITY_SECURITY_LEVEL,
            VIRTUALSERVER_LOG_CLIENT,
            VIRTUALSERVER_LOG_QUERY,
            VIRTUALSERVER_LOG_CHANNEL,
            VIRTUALSERVER_LOG_PERMISSIONS,
            VIRTUALSERVER_LOG_SERVER,
            VIRTUALSERVER_LOG_FILETRANSFER,
            VIRTUALSERVER_MIN_CLIENT_VERSION,
            VIRTUALSERVER_NAME_PHONETIC,
            VIRTUALSERVER_ICON_ID,
            VIRTUALSERVER_RESERVED_SLOTS,
            VIRTUALSERVER_TOTAL_PACKETLOSS_SPEECH,
            VIRTUALSERVER_TOTAL_PACKETLOSS_KEEPALIVE,
            VIRTUALSERVER_TOTAL_PACKETLOSS_CONTROL,
            VIRTUALSERVER_TOTAL_PACKETLOSS_TOTAL,
            VIRTUALSERVER_TOTAL_PING,
            VIRTUALSERVER_IP,
            VIRTUALSERVER_WEBLIST_ENABLED,
            VIRTUALSERVER_AUTOGENERATED_PRIVILEGEKEY,
            VIRTUALSERVER_ASK_FOR_PRIVILEGEKEY,
            VIRTUALSERVER_HOSTBANNER_MODE,
            VIRTUALSERVER_ENDMARKER_RARE
        }

        /// <summary>
        /// Starts at 1, not 0: CLIENT is 1, CHANNEL is 2, SERVER is 3 and MAX is 4. A raw 0 matches
        /// no member.
        /// </summary>
        public enum TextMessageTargetMode : uint
        {
            TextMessageTarget_CLIENT = 1u,
            TextMessageTarget_CHANNEL,
            TextMessageTarget_SERVER,
            TextMessageTarget_MAX
        }

        /// <summary>
        /// Backed by int with values 0, 1 and 2. It is the visibility argument of the move and kick
        /// callbacks.
        /// </summary>
        public enum TSVisibility : int
        {
            ENTER_VISIBILITY,
            RETAIN_VISIBILITY,
            LEAVE_VISIBILITY
        }

        /// <summary>
        /// The type used by every placeholder callback slot. It takes no arguments and returns
        /// nothing.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void dummyDelegate();

        /// <summary>
        /// The connection-status callback. errorNumber can be compared with ERROR_ok or cast to
        /// eClientCAPIErrors.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onConnectStatusChangeEvent(ulong serverConnectionHandlerID, ConnectStatus newStatus, uint errorNumber);

        /// <summary>
        /// String parameters in these delegates use the default delegate string marshalling, not
        /// the explicit UTF-8 decoding done by the result structs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onNewChannelEvent(ulong serverConnectionHandlerID, ulong channelID, ulong channelParentID, string channelName);

        /// <summary>
        /// targetMode shows where the message was sent. toClientID is only meaningful alongside it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onTextMessageEvent(ulong serverConnectionHandlerID, TextMessageTargetMode targetMode, ushort toClientID, ushort fromClientID, string fromName, string invokerUniqueIdentifier, string message);

        /// <summary>
        /// status and isReceivedWhisper arrive as plain ints. Any non-zero value is read as set.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onTalkStatusChangeEvent(ulong serverConnectionHandlerID, int status, int isReceivedWhisper, ushort clientID);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onClientPokeEvent(ulong serverConnectionHandlerID, ushort fromClientID, string pokerName, string invokerUniqueIdentifier, string message);

        /// <summary>
        /// flag carries a property ID as an int, while oldValue and newValue carry its values as
        /// text.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onClientSelfVariableUpdateEvent(ulong serverConnectionHandlerID, int flag, string oldValue, string newValue);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onCurrentServerConnectionChanged(ulong serverConnectionHandlerID);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onUpdateChannelEvent(ulong serverConnectionHandlerID, ulong channelID);

        /// <summary>
        /// Carries the updated clientID together with the ID, name and identifier of the client
        /// that made the change.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onUpdateClientEvent(ulong serverConnectionHandlerID, ushort clientID, ushort invokerID, string invokerName, string invokerUniqueIdentifier);

        /// <summary>
        /// The three move callbacks share the first five parameters: handler, client, old channel,
        /// new channel and visibility. After those they carry different extra arguments.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onClientMoveEvent(ulong serverConnectionHandlerID, ushort clientID, ulong oldChannelID, ulong newChannelID, TSVisibility visibility, string moveMessage, string clientName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onClientMoveSubscriptionEvent(ulong serverConnectionHandlerID, ushort clientID, ulong oldChannelID, ulong newChannelID, TSVisibility visibility, string clientName);

        /// <summary>
        /// The last four parameters identify who moved the client and with what message. They
        /// appear in the same positions as the kicker fields of the two kick callbacks.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onClientMoveMovedEvent(ulong serverConnectionHandlerID, ushort clientID, ulong oldChannelID, ulong newChannelID, TSVisibility visibility, ushort moverID, string moverName, string moverUniqueIdentifier, string moveMessage);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onClientKickFromChannelEvent(ulong serverConnectionHandlerID, ushort clientID, ulong oldChannelID, ulong newChannelID, TSVisibility visibility, ushort kickerID, string kickerName, string kickerUniqueIdentifier, string kickMessage);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onClientKickFromServerEvent(ulong serverConnectionHandlerID, ushort clientID, ulong oldChannelID, ulong newChannelID, TSVisibility visibility, ushort kickerID, string kickerName, string kickerUniqueIdentifier, string kickMessage);

        /// <summary>
        /// Reads bytes one at a time from i_Ptr until the first zero byte and returns them without
        /// the terminator. For example, 41 42 00 yields a two-byte list after three reads. The
        /// pointer must reference a zero-terminated buffer, because the loop has no length limit.
        /// </summary>
        public static List<byte> MarshalPtrToByteArray(IntPtr i_Ptr)
        {
            List<byte> byteList = new List<byte>();
            int position = 0;
            while(true)
            {
                // The post-increment moves the offset forward after each read, so the terminator
                // is the last byte read.
                byte foo = Marshal.ReadByte(i_Ptr, position++);
                if (foo == 0)
                    break;

                byteList.Add(foo);
            }
            return byteList;
        }
    }
}
