// +----------------------------------------------------------------+
// | SPEDLIVE DLL - C# DEFINES                                             |
// +----------------------------------------------------------------+
// 
using System;
using System.Runtime.InteropServices;

namespace speedlive_cs_dll
{
	/// <summary>
	/// Each wrapper around a speedlive.dll export copies any setup structure into a freshly
	/// allocated unmanaged block, calls the export, copies results back where the method needs
	/// them, frees the block, and catches and discards every exception, so callers get no failure
	/// signal. Most wrappers take the hVidDisp handle that speedlive_open writes.
	/// </summary>
	public class speedliveCS
	{
		//==============================================================================================================
		// enums
		//==============================================================================================================
		public enum PROTOCOL
		{
			/// <summary>
			/// The values are fixed explicitly because the setup and info structures carry protocol
			/// as a plain Int32. These numbers, not the enum type, are what reaches the native
			/// side.
			/// </summary>
			Protocol_PRIVATE = 0,
			Protocol_UDPTS = 1,
			Protocol_RTPUDP = 2,
			Protocol_RTSPUDP = 3,
			Protocol_RTSPTCP = 4,
			Protocol_Split = 5
		};

		/// <summary>
		/// speedlive_start and speedlive_stop forward action_bit unchanged as an Int32, and
		/// speedlive_info_t.action_bit is read back the same way.
		/// </summary>
		public enum ACTION_BIT
		{
			PLAYBACK_BIT = 0,
			PLAYBACK_STREAMING_BIT = 1,
			STREAMING_BIT = 2,
			RECORD_BIT = 3
		};

		//==============================================================================================================
		// structures
		//==============================================================================================================
		[Serializable()]
		public struct playback_setup_t
		{
			/// <summary>
			/// PLAYER_DIR_PREVWARD takes the implicit value 1.
			/// </summary>
			public enum PLAYER_DIR
			{
				PLAYER_DIR_FORWARD = 0,
				PLAYER_DIR_PREVWARD,
			}
			/// <summary>
			/// Implicit numbering runs from PLAYER_SPD_PAUSE = 0 up to PLAYER_SPD_FAST = 6, so
			/// inserting a member shifts every later value.
			/// </summary>
			public enum PLAYER_SPEED
			{
				PLAYER_SPD_PAUSE = 0,
				PLAYER_SPD_NORMAL,
				PLAYER_SPD_X2,
				PLAYER_SPD_X3,
				PLAYER_SPD_X4,
				PLAYER_SPD_X5,
				PLAYER_SPD_FAST,
			}
			/// <summary>
			/// Marshaled inline as exactly playback_file_name_length characters rather than as a
			/// pointer. Str2charArr can fill such an array with a terminated name.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = DefineConstants.playback_file_name_length)]
			public char[] file_name;
			/// <summary>
			/// Field order is the marshaled layout, because C# structs default to sequential
			/// layout. Reordering or adding a field moves every later field that the native side
			/// reads, and the same holds for every structure here.
			/// </summary>
			public Int32 is_cyclic;
			public Int32 is_trick_mode;
			public Int32 direction;
			public Int32 speed;
			public Int32 play_slow_on_end;
			public Int32 s_transport;	/* unused */
			public Int32 protocol;
			public Int32 ip;
			public Int32 port;
		};

		/// <summary>
		/// speedlive_set_event sends this structure to native code. It holds only Int32 fields, so
		/// freeing its unmanaged copy is the only cleanup it needs.
		/// </summary>
		[Serializable()]
		public struct playback_event_t
		{
			public enum playback_event
			{
				SEEK_EVENT = 0,
				PLAYBACK_TAG_EVENT = 1,
				RECORD_TAG_EVENT = 2,
				UPDATE_EVENT = 3

			}
			public Int32 event_type;
			public Int32 sec;
			public Int32 dir;
			public Int32 speed;
		};

		/// <summary>
		/// speedlive_open passes this structure. hwnd is an IntPtr, so the structure's marshaled
		/// size follows the process pointer width.
		/// </summary>
		[Serializable()]
		public struct speedlive_setup_t
		{
			public Int32 flags;
			public Int32 self_drow;
			public IntPtr hwnd;
			public Int32 width;
			public Int32 height;
		};

		/// <summary>
		/// StructureToPtr marshals the two String fields as pointers to unmanaged copies it
		/// allocates. That is why speedlive_set_streaming_param calls DestroyStructure before
		/// freeing the block.
		/// </summary>
		[Serializable()]
		public struct streaming_setup_t
		{
			public Int32 port;
			public Int32 multicast_addr;
			public Int32 protocol;
			public String rtsp_url;
			public String rtsp_sdp;
			public Int32 rtsp_port;
			public Int32 dst_port;
			public Int32 dst_ip;
			public Int32 sync_delay_ms;
			public Int32 analize_mode;
			public Int32 src_app;
		};

		/// <summary>
		/// Mixes an inline character buffer (directory_path) with a pointer-marshaled String
		/// (file_name). Only file_name leaves an unmanaged copy that DestroyStructure must release.
		/// </summary>
		[Serializable()]
		public struct record_setup_t
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = DefineConstants.playback_file_name_length)]
			public char[] directory_path;	/* NULL as current directory */
			public String file_name;
			public Int32 time_seconds;		/* if record via UDP */
			public Int32 is_cyclic;
			public Int32 cyclic_time_sec;
			public Int32 is_trick_mode;
		};

		/// <summary>
		/// file_name is the only pointer-marshaled field here, and DestroyStructure in
		/// speedlive_set_data_param releases it.
		/// </summary>
		[Serializable()]
		public struct data_setup_t
		{
			public Int32 is_send_by_eth;  /* set by application */
			public Int32 is_save_by_file;
			public Int32 ip;
			public Int32 port;
			public String file_name;	/* save in this file name */
		};

		[Serializable()]
		public struct get_stream_info_t		/* GUI USAGE ONLY */
		{
			public Int32 inp_fps;
			public Int32 imp_bitrate;
			public Int32 inp_dec_error;
			public Int32 inp_dec_frame;
			public Int32 inp_disp_frames;
			public Int32 protocol;
			public Int32 v_codec;
			public Int32 a_codec;
			public Int32 a_sample_rate;
			public Int32 a_bitrate;
			public Int32 a_channles;
			public Int32 a_bits_per_ch;
			public Int32 d_codec;
			public Int32 d_bitrate;
			public Int32 d_packets;
			public Int32 transcode_tx_frames;
			public Int32 src_ip_addr;
		};

		[Serializable()]
		public struct record_info_t			/* GUI USAGE ONLY */
		{
			public String file_name;
			public Int32 kb_size;
			public Int32 sec_size;
		};

		[Serializable()]
		public struct sdx_player_status_t		/* GUI USAGE ONLY */
		{
			private enum statues
			{
				PLAYER_STATUS_OFF = 0,
				PLAYER_STATUS_PLAYING,
				PLAYER_STATUS_PAUSING,  /* or speed<100	 */
				PLAYER_STATUS_EOF,
				PLAYER_STATUS_SOF
			}
			public Int32 state;
			public Int32 second;
			public Int32 direction;
			public Int32 speed;
			public Int32 type;/* PLAYBACK_PRIVATE 0 ,PLAYBACK_SPDP 1 */
			public Int32 total_second;
			public Int32 is_recording;/* GUI USAGE */
			public Int32 eof;
			public Int32 sof;
			/// <summary>
			/// This field has no access modifier, so it is private and cannot be read outside the
			/// struct. It still takes its playback_file_name_length slots in the marshaled layout.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = DefineConstants.playback_file_name_length)]
			char[] full_file_name;
		};

		[Serializable()]
		public struct stream_info_t		/* GUI USAGE ONLY */
		{
			public Int32 protocol;
			public Int32 frame_count;
		};

		/// <summary>
		/// Nested structures are laid out inline in field order. The whole block, including
		/// record_info.file_name as a pointer, is what speedlive_get_info passes in and reads back.
		/// </summary>
		[Serializable()]
		public struct speedlive_info_t			/* GUI USAGE ONLY */
		{
			public Int32 action_bit;
			public Int32 inp_width;
			public Int32 inp_height;
			public Int32 active_app;
			public get_stream_info_t stream_info;
			public sdx_player_status_t player_info;
			public record_info_t record_info;
			public stream_info_t pb_stream_info;
		};

		//==============================================================================================================
		// library
		//==============================================================================================================

		[DllImport("speedlive.dll", EntryPoint = "speedlive_open_cs")]
		private extern static Int32 speedlive_open_cs
			(
			IntPtr pSetup,
			ref IntPtr hVidDisp
			);

		/// <summary>
		/// hVidDisp is passed by ref so the native call can write the handle that the later
		/// wrappers take. If anything throws, hVidDisp keeps the caller's value. The unmanaged copy
		/// of my_setup exists only for the duration of the call.
		/// </summary>
		public static void speedlive_open(speedliveCS.speedlive_setup_t my_setup, ref IntPtr hVidDisp)
		{
			try
			{

				IntPtr ptrMySetup = Marshal.AllocHGlobal(
				Marshal.SizeOf(my_setup));
				// false is passed because the block is freshly allocated and holds no earlier
				// pointers for StructureToPtr to free. The other wrappers pass false for the same
				// reason.
				Marshal.StructureToPtr(my_setup, ptrMySetup, false);

				speedlive_open_cs(ptrMySetup, ref hVidDisp);

				// speedlive_setup_t has no String fields, so freeing the block releases everything
				// StructureToPtr allocated.
				Marshal.FreeHGlobal(ptrMySetup);
			}
			catch (System.Exception)
			{

			}
		}

		[DllImport("speedlive.dll", EntryPoint = "speedlive_stop_cs")]
		private extern static void speedlive_stop_cs
			(
			IntPtr hVidDisp,
			Int32 action_bit
			);

		/// <summary>
		/// The handle and action_bit are forwarded as they are. A missing DLL or entry point raises
		/// an exception here, and the catch discards it.
		/// </summary>
		public static void speedlive_stop(IntPtr hVidDisp, Int32 action_bit)
		{
			try
			{
				speedlive_stop_cs(hVidDisp, action_bit);
			}
			catch (System.Exception)
			{

			}
		}


		[DllImport("speedlive.dll", EntryPoint = "speedlive_start_cs")]
		private extern static Int32 speedlive_start_cs
			(
			IntPtr hVidDisp,
			Int32 action_bit
			);

		/// <summary>
		/// The Int32 result of the native call is not inspected, so this method reports nothing
		/// back to the caller.
		/// </summary>
		public static void speedlive_start(IntPtr hVidDisp, Int32 action_bit)

		{
			try
			{
				speedlive_start_cs(hVidDisp, action_bit);
			}
			catch (System.Exception)
			{

			}
		}




		[DllImport("speedlive.dll", EntryPoint = "speedlive_close_cs")]
		private extern static void speedlive_close_cs
			(
			IntPtr hVidDisp
			);

		/// <summary>
		/// This method returns normally even when the native call throws, so the caller cannot tell
		/// from it whether the handle was closed.
		/// </summary>
		public static void speedlive_close(IntPtr hVidDisp)
		{
			try
			{
				speedlive_close_cs(hVidDisp);
			}
			catch (System.Exception)
			{

			}
		}

		[DllImport("speedlive.dll", EntryPoint = "speedlive_set_playback_param_cs")]
		private extern static Int32 speedlive_set_playback_param_cs
			(
			IntPtr hVidDisp,
			IntPtr playback_param
			);

		/// <summary>
		/// playback_param is taken by ref but only read, and nothing is copied back. The structure
		/// has no String fields, so FreeHGlobal alone releases the copy.
		/// </summary>
		public static void speedlive_set_playback_param(IntPtr hVidDisp, ref speedliveCS.playback_setup_t playback_param)
		{

			try
			{
				IntPtr ptrMyPlaybackSetup = Marshal.AllocHGlobal(
				Marshal.SizeOf(playback_param));
				Marshal.StructureToPtr(playback_param, ptrMyPlaybackSetup, false);

				speedlive_set_playback_param_cs(hVidDisp, ptrMyPlaybackSetup);

				Marshal.FreeHGlobal(ptrMyPlaybackSetup);

			}
			catch (System.Exception)
			{

			}
		}


		[DllImport("speedlive.dll", EntryPoint = "speedlive_set_streaming_param_cs")]
		private extern static Int32 speedlive_set_streaming_param_cs
			(
			IntPtr hVidDisp,
			IntPtr streaming_param
			);
		public static void speedlive_set_streaming_param(IntPtr hVidDisp, ref speedliveCS.streaming_setup_t streaming_param)

		{
			try
			{
				IntPtr ptrStreamingSetup = Marshal.AllocHGlobal(
				Marshal.SizeOf(streaming_param));
				Marshal.StructureToPtr(streaming_param, ptrStreamingSetup, false);

				speedlive_set_streaming_param_cs(hVidDisp, ptrStreamingSetup);

				// This call must run before FreeHGlobal because it reads the rtsp_url and rtsp_sdp
				// pointers out of the block to free their unmanaged copies.
				Marshal.DestroyStructure(ptrStreamingSetup, typeof(speedliveCS.streaming_setup_t));
				Marshal.FreeHGlobal(ptrStreamingSetup);
			}
			catch (System.Exception)
			{

			}

		}

		[DllImport("speedlive.dll", EntryPoint = "speedlive_set_record_param_cs")]
		private extern static Int32 speedlive_set_record_param_cs
			(
			IntPtr hVidDisp,
			IntPtr record_param
			);
		public static void speedlive_set_record_param(IntPtr hVidDisp, ref speedliveCS.record_setup_t record_param)

		{
			try
			{
				IntPtr ptrRecordSetup = Marshal.AllocHGlobal(
				Marshal.SizeOf(record_param));
				Marshal.StructureToPtr(record_param, ptrRecordSetup, false);

				speedlive_set_record_param_cs(hVidDisp, ptrRecordSetup);

				// Releases the unmanaged copy of file_name while the block still holds its
				// pointer. directory_path is inline and needs nothing extra.
				Marshal.DestroyStructure(ptrRecordSetup, typeof(speedliveCS.record_setup_t));
				Marshal.FreeHGlobal(ptrRecordSetup);
			}
			catch (System.Exception)
			{

			}
		}

		[DllImport("speedlive.dll", EntryPoint = "speedlive_switch_dispatch_cs")]
		private extern static Int32 speedlive_switch_dispatch_cs
			(
			IntPtr hVidDisp,
			Int32 dispatch_src
			);

		/// <summary>
		/// dispatch_src goes to native code unchanged, and the Int32 result is not inspected.
		/// </summary>
		public static void speedlive_switch_dispatch(IntPtr hVidDisp, Int32 dispatch_src)
		{
			try
			{
				speedlive_switch_dispatch_cs(hVidDisp, dispatch_src);
			}
			catch (System.Exception)
			{

			}
		}

		[DllImport("speedlive.dll", EntryPoint = "speedlive_set_data_param_cs")]
		private extern static Int32 speedlive_set_data_param_cs
			(
			IntPtr hVidDisp,
			IntPtr data_param
			);

		public static void speedlive_set_data_param(IntPtr hVidDisp, ref speedliveCS.data_setup_t data_param)
		{
			try
			{
				IntPtr ptrDataSetup = Marshal.AllocHGlobal(
				Marshal.SizeOf(data_param));
				Marshal.StructureToPtr(data_param, ptrDataSetup, false);

				speedlive_set_data_param_cs(hVidDisp, ptrDataSetup);

				// Frees the unmanaged copy of file_name before the block that points to it is
				// released.
				Marshal.DestroyStructure(ptrDataSetup, typeof(speedliveCS.data_setup_t));
				Marshal.FreeHGlobal(ptrDataSetup);
			}
			catch (System.Exception)
			{

			}
		}

		[DllImport("speedlive.dll", EntryPoint = "speedlive_get_action_cs")]
		private extern static Int32 speedlive_get_action_cs
			(
			);

		/// <summary>
		/// Returns the native result, or the initial 0 when the native call throws.
		/// </summary>
		public static Int32 speedlive_get_action()
		{
			Int32 val_int = 0;
			try
			{
				val_int = speedlive_get_action_cs();
			}
			catch (System.Exception)
			{

			}
			return val_int;
		}

		[DllImport("speedlive.dll", EntryPoint = "speedlive_get_dll_ver_cs")]
		private extern static void speedlive_get_dll_ver_cs
			(
			ref Int32 dll_ver
			);

		/// <summary>
		/// dll_ver is passed by ref for the native side to write. If the call throws, dll_ver keeps
		/// whatever the caller set.
		/// </summary>
		public static void speedlive_get_dll_ver(ref Int32 dll_ver)
		{
			try
			{
				speedlive_get_dll_ver_cs(ref dll_ver);
			}
			catch (System.Exception)
			{

			}

		}

		[DllImport("speedlive.dll", EntryPoint = "speedlive_setup_port_cs")]
		private extern static void speedlive_setup_port_cs
			(
			IntPtr hVidDisp,
			Int32 port
			);

		/// <summary>
		/// port is forwarded as a plain Int32, and this wrapper does no range check.
		/// </summary>
		public static void speedlive_setup_port(IntPtr hVidDisp, Int32 port)
		{
			try
			{
				speedlive_setup_port_cs(hVidDisp, port);
			}
			catch (System.Exception)
			{

			}

		}

		[DllImport("speedlive.dll", EntryPoint = "speedlive_get_info_cs")]
		private extern static void speedlive_get_info_cs
			(
			IntPtr hVidDisp,
			IntPtr info,
			Int32 reset
			);

		/// <summary>
		/// info is copied in, filled by native code, and then replaced as a whole by the read-back.
		/// reset is forwarded unchanged. If anything throws, info keeps its earlier contents.
		/// </summary>
		public static void speedlive_get_info(IntPtr hVidDisp, ref speedliveCS.speedlive_info_t info, Int32 reset)
		{
			try
			{
				IntPtr ptrSpeedliveInfo = Marshal.AllocHGlobal(
				  Marshal.SizeOf(info));
				Marshal.StructureToPtr(info, ptrSpeedliveInfo, false);
				// The native call may put its own file name pointer in place of this copy's (file_name
				// leads record_info), so the copy is kept here and freed after the read-back.
				IntPtr ptrFileName = Marshal.ReadIntPtr(ptrSpeedliveInfo, (int)Marshal.OffsetOf(typeof(speedliveCS.speedlive_info_t), "record_info"));

				speedlive_get_info_cs(hVidDisp, ptrSpeedliveInfo, reset);

				// PtrToStructure builds a new struct and creates managed strings from whatever
				// String pointers the block holds after the native call.
				info = (speedliveCS.speedlive_info_t)Marshal.PtrToStructure(ptrSpeedliveInfo, typeof(speedliveCS.speedlive_info_t));
				Marshal.FreeCoTaskMem(ptrFileName);
				Marshal.FreeHGlobal(ptrSpeedliveInfo);
			}
			catch (System.Exception)
			{

			}


		}


		[DllImport("speedlive.dll", EntryPoint = "speedlive_get_tag_by_i_cs")]
		private extern static Int32 speedlive_get_tag_by_i_cs
			(
			IntPtr hVidDisp,
			Int32 tag_i
			);

		/// <summary>
		/// Returns the native result, or 0 if the call throws. tag_i is forwarded unchanged.
		/// </summary>
		public static Int32 speedlive_get_tag_by_i(IntPtr hVidDisp, Int32 tag_i)
		{
			Int32 val_int = 0;
			try
			{
				val_int = speedlive_get_tag_by_i_cs(hVidDisp, tag_i);
			}
			catch (System.Exception)
			{

			}
			return val_int;
		}

		[DllImport("speedlive.dll", EntryPoint = "speedlive_get_plbck_status_cs")]
		private extern static void speedlive_get_plbck_status_cs
			(
			IntPtr hVidDisp,
			IntPtr player_status
			);

		/// <summary>
		/// Copies the caller's status into the block, lets native code fill it, and then overwrites
		/// player_status from it, including the private full_file_name. The struct has no String
		/// fields, so freeing the block is the only cleanup.
		/// </summary>
		public static void speedlive_get_plbck_status(IntPtr hVidDisp, ref speedliveCS.sdx_player_status_t player_status)
		{
			try
			{
				IntPtr ptrPlayerStatus = Marshal.AllocHGlobal(
				   Marshal.SizeOf(player_status));
				Marshal.StructureToPtr(player_status, ptrPlayerStatus, false);

				speedlive_get_plbck_status_cs(hVidDisp, ptrPlayerStatus);

				player_status = (speedliveCS.sdx_player_status_t)Marshal.PtrToStructure(ptrPlayerStatus, typeof(speedliveCS.sdx_player_status_t));

				Marshal.FreeHGlobal(ptrPlayerStatus);
			}
			catch (System.Exception)
			{

			}


		}

		[DllImport("speedlive.dll", EntryPoint = "speedlive_set_event_cs")]
		private extern static void speedlive_set_event_cs
			(
			IntPtr hVidDisp,
			IntPtr event_params
			);

		/// <summary>
		/// event_params is passed by value, and its unmanaged copy is freed as soon as the native
		/// call returns.
		/// </summary>
		public static void speedlive_set_event(IntPtr hVidDisp, speedliveCS.playback_event_t event_params)
		{
			try
			{
				IntPtr ptrEvent = Marshal.AllocHGlobal(
				   Marshal.SizeOf(event_params));
				Marshal.StructureToPtr(event_params, ptrEvent, false);

				speedlive_set_event_cs(hVidDisp, ptrEvent);
				Marshal.FreeHGlobal(ptrEvent);
			}
			catch (System.Exception)
			{

			}
		}


		//==============================================================================================================
		//User over-lay & Re-encode calback
		//==============================================================================================================

		public delegate void DelegateNotify(
		   IntPtr p_param, Int32 video_ch, UInt32 pixelformat,
							  Int32 witdh, Int32 height, Int32 pitch,
							  IntPtr bitmap, IntPtr ext);


		[DllImport("speedlive.dll", EntryPoint = "speedlive_register_user_overlay_cs")]
		private extern static void speedlive_register_user_overlay_cs
			(
			IntPtr hVidDisp,
			DelegateNotify func,
			IntPtr callback_param
			);

		/// <summary>
		/// The marshaler hands native code a function pointer for func. That pointer stays valid
		/// only while the delegate object is reachable, so the caller must hold a reference for as
		/// long as native code may call it. callback_param passes through untouched.
		/// </summary>
		public static void speedlive_register_user_overlay(IntPtr hVidDisp, DelegateNotify func, IntPtr callback_param)
		{
			try
			{
				speedlive_register_user_overlay_cs(hVidDisp, func, callback_param);
			}
			catch (System.Exception)
			{

			}
		}


		[DllImport("speedlive.dll", EntryPoint = "speedlive_register_record_encode_frame_cs")]
		private extern static void speedlive_register_record_encode_frame_cs
			(
			IntPtr hVidDisp,
			DelegateNotify callback,
			IntPtr callback_param,
			DelegateNotify index_func
			);

		/// <summary>
		/// callback and index_func are both marshaled as function pointers, under the same lifetime
		/// rule as the overlay callback. The caller must keep both delegates reachable.
		/// </summary>
		public static void speedlive_register_record_encode_frame
		(IntPtr hVidDisp, DelegateNotify callback, IntPtr callback_param, DelegateNotify index_func)
		{
			try
			{
				speedlive_register_record_encode_frame_cs(hVidDisp, callback, callback_param, index_func);
			}
			catch (System.Exception)
			{

			}
		}
		[DllImport("speedlive.dll", EntryPoint = "speedlive_put_encode_frame_cs")]
		private extern static void speedlive_put_encode_frame_cs
			(
			IntPtr hVidDisp,
			IntPtr enc_frame,
			Int32 enc_frame_size
			);

		/// <summary>
		/// enc_frame is forwarded as a raw pointer along with enc_frame_size. The caller owns that
		/// memory, and this wrapper neither copies nor frees it.
		/// </summary>
		public static void speedlive_put_encode_frame
		(IntPtr hVidDisp, IntPtr enc_frame, Int32 enc_frame_size)
		{
			try
			{
				speedlive_put_encode_frame_cs(hVidDisp, enc_frame, enc_frame_size);
			}
			catch (System.Exception)
			{

			}
		}
		/// <summary>
		/// Copies S into CA as a terminated string of at most CA.Length - 1 characters, and slots
		/// past the terminator keep their old contents. A null or empty S just sets CA[0] = '\0'.
		/// For example, S = "abcdefg" into a 5-slot CA copies "abcd" and puts the terminator in
		/// CA[4]. CA must have at least one element, or the final index becomes -1.
		/// </summary>
		public static
		void Str2charArr(String S, char[] CA)
		{
			int i;
			int len = (S != null) ? S.Length : 0;

			if (len != 0)
				for (i = 0; i < len && i < CA.Length - 1; i++) CA[i] = S[i];

			// Terminates right after the text if it fits, otherwise in the last slot.
			CA[len < CA.Length ? len : CA.Length - 1] = '\0';
		}
	}
}
