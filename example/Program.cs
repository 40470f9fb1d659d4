// Plays the file named by the first argument and records to the file named by the second,
// through speedliveCS: dotnet run --project example -- INPUT RECORD_FILE
using System;
using System.Runtime.InteropServices;
using speedlive_cs_dll;

// Runs one session end to end: opens a 640x480 handle, registers an overlay callback and an encode
// callback paired with an index callback, then plays args[0], seeks to second 30 and tags it, and
// prints the player status. It then starts recording to args[1], prints the session info, stops
// recording, stops playback and closes the handle. The encode callback writes each frame it
// receives back into the same handle through speedlive_put_encode_frame, so it relies on
// speedlive_open having set hVidDisp before any frame arrives.
IntPtr hVidDisp = IntPtr.Zero;
speedliveCS.speedlive_open(new speedliveCS.speedlive_setup_t { width = 640, height = 480 }, ref hVidDisp);

// The delegates stay referenced while registered: the native side keeps only their pointers.
speedliveCS.DelegateNotify overlay = (p_param, video_ch, pixelformat, width, height, pitch, bitmap, ext) =>
	Console.WriteLine($"overlay: {width}x{height} frame, pitch {pitch}");
// The byte count is pitch times height, so a 2560-byte pitch over 480 rows hands 1,228,800 bytes
// to speedlive_put_encode_frame.
speedliveCS.DelegateNotify encode = (p_param, video_ch, pixelformat, width, height, pitch, bitmap, ext) =>
	speedliveCS.speedlive_put_encode_frame(hVidDisp, bitmap, pitch * height);
speedliveCS.DelegateNotify index_func = (p_param, video_ch, pixelformat, width, height, pitch, bitmap, ext) =>
	Console.WriteLine($"index: {pitch} encoded bytes recorded");
speedliveCS.speedlive_register_user_overlay(hVidDisp, overlay, IntPtr.Zero);
speedliveCS.speedlive_register_record_encode_frame(hVidDisp, encode, IntPtr.Zero, index_func);

// file_name must be exactly 200 chars long to marshal; with any other length
// speedlive_set_playback_param sends nothing to the player.
var playback = new speedliveCS.playback_setup_t { file_name = new char[200], speed = (Int32)speedliveCS.playback_setup_t.PLAYER_SPEED.PLAYER_SPD_NORMAL };
speedliveCS.Str2charArr(args[0], playback.file_name);
speedliveCS.speedlive_set_playback_param(hVidDisp, ref playback);
speedliveCS.speedlive_start(hVidDisp, (Int32)speedliveCS.ACTION_BIT.PLAYBACK_BIT);

speedliveCS.speedlive_set_event(hVidDisp, new speedliveCS.playback_event_t { event_type = (Int32)speedliveCS.playback_event_t.playback_event.SEEK_EVENT, sec = 30 });
speedliveCS.speedlive_set_event(hVidDisp, new speedliveCS.playback_event_t { event_type = (Int32)speedliveCS.playback_event_t.playback_event.PLAYBACK_TAG_EVENT, sec = 30 });
var status = new speedliveCS.sdx_player_status_t();
speedliveCS.speedlive_get_plbck_status(hVidDisp, ref status);
// speedlive_get_tag_by_i returns -1 when the index is past the last tag, so this prints -1 if the
// tag event was not stored.
Console.WriteLine($"player: state {status.state}, second {status.second}, speed {status.speed}; tag 0 at {speedliveCS.speedlive_get_tag_by_i(hVidDisp, 0)} s");

var record = new speedliveCS.record_setup_t { directory_path = new char[200], file_name = args[1] };
speedliveCS.speedlive_set_record_param(hVidDisp, ref record);
speedliveCS.speedlive_start(hVidDisp, (Int32)speedliveCS.ACTION_BIT.RECORD_BIT);

var info = new speedliveCS.speedlive_info_t();
// A reset argument of 0 leaves the counters as they are; 1 would zero the frame count after this
// read.
speedliveCS.speedlive_get_info(hVidDisp, ref info, 0);
Console.WriteLine($"info: action bits {info.action_bit}, {info.inp_width}x{info.inp_height}, recording {info.record_info.file_name} ({info.record_info.kb_size} kB)");

speedliveCS.speedlive_stop(hVidDisp, (Int32)speedliveCS.ACTION_BIT.RECORD_BIT);
speedliveCS.speedlive_stop(hVidDisp, (Int32)speedliveCS.ACTION_BIT.PLAYBACK_BIT);
speedliveCS.speedlive_close(hVidDisp);
GC.KeepAlive(overlay);
GC.KeepAlive(encode);
GC.KeepAlive(index_func);
