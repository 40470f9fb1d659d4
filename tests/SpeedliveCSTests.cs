/*
 * Exercises the speedliveCS wrapper against its native session calls with xUnit. Each test opens a
 * handle through Open and sets it up with the set_*_param calls or playback events. It then starts
 * action bits, reads the results back through speedlive_get_info and speedlive_get_plbck_status,
 * and closes the handle. Callback tests capture what the native side passes into tuples through
 * closures and keep the delegates alive past close. One test bounds native heap growth by reading
 * glibc's mallinfo2 counters, so it needs a libc that exports mallinfo2.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace speedlive_cs_dll.Tests
{
	/// <summary>
	/// All tests stay in one class, so they run one at a time: the stand-in's speedlive_get_action
	/// answers for the whole process.
	/// </summary>
	public class SpeedliveCSTests : IDisposable
	{
		/// <summary>
		/// A file name array of any other length cannot be marshaled, as the playback test below
		/// shows.
		/// </summary>
		const Int32 file_name_length = 200; /* the inline file name arrays' SizeConst */

		/// <summary>
		/// xUnit builds a new class instance for each test, so each test writes its record and data
		/// files into a directory of its own.
		/// </summary>
		readonly string dir = Directory.CreateTempSubdirectory("speedlive").FullName;

		public void Dispose() => Directory.Delete(dir, true);

		/// <summary>glibc's malloc counters; uordblks is the bytes handed out in all arenas.</summary>
		struct mallinfo2_t { public nuint arena, ordblks, smblks, hblks, hblkhd, usmblks, fsmblks, uordblks, fordblks, keepcost; }

		/// <summary>
		/// The struct is returned by value, so its field order and nuint widths must match glibc's
		/// struct mallinfo2 exactly.
		/// </summary>
		[DllImport("libc")]
		static extern mallinfo2_t mallinfo2();

		/// <summary>
		/// Asserting a nonzero handle here makes a failed open fail the test at once instead of at
		/// a later call on a null handle.
		/// </summary>
		static IntPtr Open(Int32 width, Int32 height)
		{
			IntPtr hVidDisp = IntPtr.Zero;
			speedliveCS.speedlive_open(new speedliveCS.speedlive_setup_t { width = width, height = height }, ref hVidDisp);
			Assert.NotEqual(IntPtr.Zero, hVidDisp);
			return hVidDisp;
		}

		/// <summary>
		/// With reset 1 the returned info still holds the counts, and the next call reads the frame
		/// count as 0.
		/// </summary>
		static speedliveCS.speedlive_info_t Info(IntPtr hVidDisp, Int32 reset = 0)
		{
			var info = new speedliveCS.speedlive_info_t();
			speedliveCS.speedlive_get_info(hVidDisp, ref info, reset);
			return info;
		}

		static speedliveCS.sdx_player_status_t Status(IntPtr hVidDisp)
		{
			var status = new speedliveCS.sdx_player_status_t();
			speedliveCS.speedlive_get_plbck_status(hVidDisp, ref status);
			return status;
		}

		/// <summary>
		/// dir and speed default to 0; in these tests only UPDATE_EVENT gives them values.
		/// </summary>
		static void Event(IntPtr hVidDisp, speedliveCS.playback_event_t.playback_event type, Int32 sec, Int32 dir = 0, Int32 speed = 0)
		{
			speedliveCS.speedlive_set_event(hVidDisp, new speedliveCS.playback_event_t { event_type = (Int32)type, sec = sec, dir = dir, speed = speed });
		}

		static void Start(IntPtr hVidDisp, speedliveCS.ACTION_BIT bit) => speedliveCS.speedlive_start(hVidDisp, (Int32)bit);

		/// <summary>
		/// Fills directory_path with this test's directory, so get_info later reports the record
		/// file as Path.Combine(dir, file_name).
		/// </summary>
		void SetRecord(IntPtr hVidDisp, string file_name)
		{
			var record = new speedliveCS.record_setup_t { directory_path = new char[file_name_length], file_name = file_name };
			speedliveCS.Str2charArr(dir, record.directory_path);
			speedliveCS.speedlive_set_record_param(hVidDisp, ref record);
		}

		[Fact]
		public void OpenReportsTheSessionSizeUntilClosed()
		{
			IntPtr hVidDisp = Open(640, 480);
			var info = Info(hVidDisp);
			Assert.Equal((640, 480), (info.inp_width, info.inp_height));
			speedliveCS.speedlive_close(hVidDisp);
		}

		[Fact]
		public void PlaybackParamAndStartStopReachThePlayerStatus()
		{
			IntPtr hVidDisp = Open(64, 48);
			var playback = new speedliveCS.playback_setup_t
			{
				file_name = new char[file_name_length],
				direction = (Int32)speedliveCS.playback_setup_t.PLAYER_DIR.PLAYER_DIR_PREVWARD,
				speed = (Int32)speedliveCS.playback_setup_t.PLAYER_SPEED.PLAYER_SPD_X2,
				protocol = (Int32)speedliveCS.PROTOCOL.Protocol_RTSPTCP
			};
			speedliveCS.Str2charArr("clip.ts", playback.file_name);
			speedliveCS.speedlive_set_playback_param(hVidDisp, ref playback);
			Start(hVidDisp, speedliveCS.ACTION_BIT.PLAYBACK_BIT);
			var status = Status(hVidDisp);
			// state reads 1 while playing and falls to 0 once playback is stopped below.
			Assert.Equal((1, 1, 2, 4), (status.state, status.direction, status.speed, status.type));
			Assert.Equal(4, Info(hVidDisp).pb_stream_info.protocol);
			speedliveCS.speedlive_stop(hVidDisp, (Int32)speedliveCS.ACTION_BIT.PLAYBACK_BIT);
			Assert.Equal(0, Status(hVidDisp).state);

			// A file name array of the wrong length can't be marshaled: the wrapper swallows the
			// error and nothing reaches the native side.
			playback.file_name = new char[10];
			playback.speed = (Int32)speedliveCS.playback_setup_t.PLAYER_SPEED.PLAYER_SPD_FAST;
			speedliveCS.speedlive_set_playback_param(hVidDisp, ref playback);
			// speed is still 2 from the X2 setup, which shows the FAST setting never arrived.
			Assert.Equal(2, Status(hVidDisp).speed);
			speedliveCS.speedlive_close(hVidDisp);
		}

		[Fact]
		public void EventsSeekTagAndUpdateThePlayer()
		{
			IntPtr hVidDisp = Open(64, 48);
			// The seek sets second to 42, and both tag kinds go into one list in call order: index
			// 0 holds 10, index 1 holds 20, index 2 is past the end and returns -1. UPDATE_EVENT
			// then sets direction 1 and speed 3.
			Event(hVidDisp, speedliveCS.playback_event_t.playback_event.SEEK_EVENT, 42);
			Event(hVidDisp, speedliveCS.playback_event_t.playback_event.PLAYBACK_TAG_EVENT, 10);
			Event(hVidDisp, speedliveCS.playback_event_t.playback_event.RECORD_TAG_EVENT, 20);
			Event(hVidDisp, speedliveCS.playback_event_t.playback_event.UPDATE_EVENT, 0, 1, 3);
			var status = Status(hVidDisp);
			Assert.Equal((42, 1, 3), (status.second, status.direction, status.speed));
			Assert.Equal(10, speedliveCS.speedlive_get_tag_by_i(hVidDisp, 0));
			Assert.Equal(20, speedliveCS.speedlive_get_tag_by_i(hVidDisp, 1));
			Assert.Equal(-1, speedliveCS.speedlive_get_tag_by_i(hVidDisp, 2));
			speedliveCS.speedlive_close(hVidDisp);
		}

		[Fact]
		public void StreamingParamReachesTheInfo()
		{
			IntPtr hVidDisp = Open(64, 48);
			var streaming = new speedliveCS.streaming_setup_t
			{
				port = 5004,
				protocol = (Int32)speedliveCS.PROTOCOL.Protocol_RTSPUDP,
				rtsp_url = "rtsp://localhost:8554/live",
				rtsp_sdp = "v=0",
				rtsp_port = 8554
			};
			speedliveCS.speedlive_set_streaming_param(hVidDisp, ref streaming);
			speedliveCS.speedlive_setup_port(hVidDisp, 5004);
			Start(hVidDisp, speedliveCS.ACTION_BIT.STREAMING_BIT);
			var info = Info(hVidDisp);
			// Only the streaming bit was started, so action_bit holds that single bit, 1 << 2.
			Assert.Equal((1 << 2, 3), (info.action_bit, info.stream_info.protocol));
			speedliveCS.speedlive_close(hVidDisp);
		}

		[Fact]
		public void RecordWritesTheEncodedFramesToTheRecordFile()
		{
			IntPtr hVidDisp = Open(64, 48);
			SetRecord(hVidDisp, "rec.bin");
			Start(hVidDisp, speedliveCS.ACTION_BIT.RECORD_BIT);
			Assert.Equal(1, Status(hVidDisp).is_recording);
			byte[] frame = new byte[2048];
			new Random(1).NextBytes(frame);
			// Pinning keeps the array's address fixed while the native side reads from it.
			GCHandle pinned = GCHandle.Alloc(frame, GCHandleType.Pinned);
			speedliveCS.speedlive_put_encode_frame(hVidDisp, pinned.AddrOfPinnedObject(), frame.Length);
			speedliveCS.speedlive_stop(hVidDisp, (Int32)speedliveCS.ACTION_BIT.RECORD_BIT);
			// This frame arrives after the record stop, so the file should hold only the first
			// 2048 bytes, which get_info reports as a kb_size of 2.
			speedliveCS.speedlive_put_encode_frame(hVidDisp, pinned.AddrOfPinnedObject(), frame.Length);
			pinned.Free();

			var info = Info(hVidDisp);
			string path = Path.Combine(dir, "rec.bin");
			Assert.Equal((path, 2), (info.record_info.file_name, info.record_info.kb_size));
			Assert.Equal(frame, File.ReadAllBytes(path));

			// Polling with the same info hands the read-back file name in again; the native copy
			// made of it must be freed each time.
			nuint before = mallinfo2().uordblks;
			for (int i = 0; i < 1000; i++)
				speedliveCS.speedlive_get_info(hVidDisp, ref info, 0);
			// A native copy of the path of at least path.Length bytes kept on each of the 1000
			// calls would grow uordblks by at least twice the allowed bound of 1000 * path.Length
			// / 2.
			Assert.InRange((long)(mallinfo2().uordblks - before), long.MinValue, 1000 * path.Length / 2);
			speedliveCS.speedlive_close(hVidDisp);
		}

		[Fact]
		public void InfoResetZeroesTheFrameCountAndDllVersionIsRead()
		{
			IntPtr hVidDisp = Open(64, 48);
			Start(hVidDisp, speedliveCS.ACTION_BIT.PLAYBACK_BIT);
			Start(hVidDisp, speedliveCS.ACTION_BIT.PLAYBACK_STREAMING_BIT);
			var info = Info(hVidDisp, 1);
			// Playback and playback streaming are bits 1 and 2, so both started give an action_bit
			// of 3, and two frames have been counted.
			Assert.Equal((3, 2, 2), (info.action_bit, info.stream_info.inp_disp_frames, info.pb_stream_info.frame_count));
			Assert.Equal(0, Info(hVidDisp).pb_stream_info.frame_count);
			speedliveCS.speedlive_close(hVidDisp);

			Int32 dll_ver = 0;
			// The DLL version is read with no handle, so it still works after close.
			speedliveCS.speedlive_get_dll_ver(ref dll_ver);
			Assert.Equal(1, dll_ver);
		}

		[Fact]
		public void UserOverlayGetsEachShownFrame()
		{
			IntPtr hVidDisp = Open(320, 240);
			var got = (param: IntPtr.Zero, width: 0, height: 0, pitch: 0);
			speedliveCS.DelegateNotify overlay = (p_param, video_ch, pixelformat, witdh, height, pitch, bitmap, ext) =>
				got = (p_param, witdh, height, pitch);
			speedliveCS.speedlive_register_user_overlay(hVidDisp, overlay, (IntPtr)7);
			Start(hVidDisp, speedliveCS.ACTION_BIT.PLAYBACK_BIT);
			// Pitch is 320 pixels at 4 bytes each, 1280; the 7 given at registration comes back
			// unchanged as p_param. The callback has already run by the time Start returns.
			Assert.Equal(((IntPtr)7, 320, 240, 1280), got);
			speedliveCS.speedlive_close(hVidDisp);
			GC.KeepAlive(overlay);
		}

		[Fact]
		public void EncodeCallbackHandsFramesBackToTheIndexFunc()
		{
			IntPtr hVidDisp = Open(16, 8);
			var indexed = (param: IntPtr.Zero, pitch: 0);
			// The encode callback passes each frame back into put_encode_frame, which triggers
			// index_func with the registration param 9 and the byte count in pitch.
			speedliveCS.DelegateNotify encode = (p_param, video_ch, pixelformat, witdh, height, pitch, bitmap, ext) =>
				speedliveCS.speedlive_put_encode_frame(hVidDisp, bitmap, pitch * height);
			speedliveCS.DelegateNotify index_func = (p_param, video_ch, pixelformat, witdh, height, pitch, bitmap, ext) =>
				indexed = (p_param, pitch);
			speedliveCS.speedlive_register_record_encode_frame(hVidDisp, encode, (IntPtr)9, index_func);
			SetRecord(hVidDisp, "chain.bin");
			Start(hVidDisp, speedliveCS.ACTION_BIT.RECORD_BIT);
			speedliveCS.speedlive_close(hVidDisp);
			GC.KeepAlive(encode);
			GC.KeepAlive(index_func);

			// 16 pixels at 4 bytes over 8 rows is 512 bytes, both in the index callback and in the
			// file.
			Assert.Equal(((IntPtr)9, 16 * 4 * 8), indexed);
			Assert.Equal(16 * 4 * 8, new FileInfo(Path.Combine(dir, "chain.bin")).Length);
		}

		[Fact]
		public void Str2charArrAlwaysTerminates()
		{
			// Pre-filling with 'x' shows exactly which chars Str2charArr writes.
			char[] Fill(string s, int length)
			{
				char[] CA = new string('x', length).ToCharArray();
				speedliveCS.Str2charArr(s, CA);
				return CA;
			}
			// A short string gets one terminator and leaves the rest untouched. A long one is cut
			// to length minus one chars plus a terminator. Null or empty input writes only a
			// terminator at index 0.
			Assert.Equal("abc\0x", new string(Fill("abc", 5)));
			Assert.Equal("abcd\0", new string(Fill("abcdef", 5)));
			Assert.Equal('\0', Fill(new string('a', 250), file_name_length)[file_name_length - 1]);
			Assert.Equal("\0xx", new string(Fill(null, 3)));
			Assert.Equal("\0xx", new string(Fill("", 3)));
		}

		[Fact]
		public void DataParamDispatchAndActionReachTheSession()
		{
			IntPtr hVidDisp = Open(64, 48);
			var data = new speedliveCS.data_setup_t { is_save_by_file = 1, file_name = Path.Combine(dir, "data.bin") };
			speedliveCS.speedlive_set_data_param(hVidDisp, ref data);
			// With is_save_by_file set to 1, the data file exists as soon as the parameter is
			// applied.
			Assert.True(File.Exists(data.file_name));

			speedliveCS.speedlive_switch_dispatch(hVidDisp, 2);
			Assert.Equal(2, Info(hVidDisp).active_app);

			Start(hVidDisp, speedliveCS.ACTION_BIT.PLAYBACK_BIT);
			// speedlive_get_action takes no handle, reading 1 while playback runs and 0 once the
			// session is closed.
			Assert.Equal(1, speedliveCS.speedlive_get_action());
			speedliveCS.speedlive_close(hVidDisp);
			Assert.Equal(0, speedliveCS.speedlive_get_action());
		}
	}
}
