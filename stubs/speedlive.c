/*
 * Stand-in for the native speedlive.dll (video player, streamer and recorder), which can't be had
 * here. It decodes, draws and sends nothing: it keeps what each entry is given, shows one blank
 * frame per start, writes handed-back encoded frames to the record file, and prints one line to
 * stderr per call. Built by speedlive.targets into the output folder as speedlive.dll.so.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define FILE_NAME_LENGTH 200 /* DefineConstants.playback_file_name_length */
#define STUB_VERSION 1

typedef void (*notify_t)(void *p_param, int32_t video_ch, uint32_t pixelformat, int32_t width,
			 int32_t height, int32_t pitch, void *bitmap, void *ext);

typedef struct { int32_t flags, self_drow; void *hwnd; int32_t width, height; } speedlive_setup_t;
typedef struct {
	char file_name[FILE_NAME_LENGTH];
	int32_t is_cyclic, is_trick_mode, direction, speed, play_slow_on_end, s_transport, protocol, ip, port;
} playback_setup_t;
typedef struct { int32_t event_type, sec, dir, speed; } playback_event_t;
typedef struct {
	int32_t port, multicast_addr, protocol;
	char *rtsp_url, *rtsp_sdp;
	int32_t rtsp_port, dst_port, dst_ip, sync_delay_ms, analize_mode, src_app;
} streaming_setup_t;
typedef struct {
	char directory_path[FILE_NAME_LENGTH];
	char *file_name;
	int32_t time_seconds, is_cyclic, cyclic_time_sec, is_trick_mode;
} record_setup_t;
typedef struct { int32_t is_send_by_eth, is_save_by_file, ip, port; char *file_name; } data_setup_t;
typedef struct {
	int32_t inp_fps, imp_bitrate, inp_dec_error, inp_dec_frame, inp_disp_frames, protocol, v_codec,
		a_codec, a_sample_rate, a_bitrate, a_channles, a_bits_per_ch, d_codec, d_bitrate, d_packets,
		transcode_tx_frames, src_ip_addr;
} get_stream_info_t;
typedef struct { char *file_name; int32_t kb_size, sec_size; } record_info_t;
typedef struct {
	int32_t state, second, direction, speed, type, total_second, is_recording, eof, sof;
	char full_file_name[FILE_NAME_LENGTH];
} sdx_player_status_t;
typedef struct { int32_t protocol, frame_count; } stream_info_t;
typedef struct {
	int32_t action_bit, inp_width, inp_height, active_app;
	get_stream_info_t stream_info;
	sdx_player_status_t player_info;
	record_info_t record_info;
	stream_info_t pb_stream_info;
} speedlive_info_t;

enum { PLAYBACK_BIT, PLAYBACK_STREAMING_BIT, STREAMING_BIT, RECORD_BIT };
enum { SEEK_EVENT, PLAYBACK_TAG_EVENT, RECORD_TAG_EVENT, UPDATE_EVENT };

typedef struct session {
	struct session *next; /* the session opened before this one */
	speedlive_setup_t setup;
	playback_setup_t playback;
	streaming_setup_t streaming;
	record_setup_t record;
	data_setup_t data;
	sdx_player_status_t player;
	int32_t action, active_app, port, frames_shown, tag_count;
	int32_t *tags;
	char record_path[2 * FILE_NAME_LENGTH + 2];
	FILE *record_file;
	long record_bytes;
	notify_t overlay, encode, index_func;
	void *overlay_param, *encode_param;
} session;

static session *opened; /* the open sessions, the one opened last first */

static char *copy(const char *s) { return s ? strdup(s) : NULL; }
static const char *text(const char *s) { return s ? s : "(null)"; }

int32_t speedlive_open_cs(speedlive_setup_t *pSetup, session **hVidDisp)
{
	session *s = calloc(1, sizeof *s);
	s->setup = *pSetup;
	s->next = opened;
	opened = s;
	*hVidDisp = s;
	fprintf(stderr, "speedlive_open flags=%d self_drow=%d width=%d height=%d -> %p\n",
		pSetup->flags, pSetup->self_drow, pSetup->width, pSetup->height, (void *)s);
	return 0;
}

void speedlive_close_cs(session *s)
{
	fprintf(stderr, "speedlive_close %p\n", (void *)s);
	if (!s)
		return;
	for (session **p = &opened; *p; p = &(*p)->next)
		if (*p == s) {
			*p = s->next;
			break;
		}
	if (s->record_file)
		fclose(s->record_file);
	free(s->streaming.rtsp_url);
	free(s->streaming.rtsp_sdp);
	free(s->record.file_name);
	free(s->data.file_name);
	free(s->tags);
	free(s);
}

static void show_blank_frame(session *s)
{
	int32_t w = s->setup.width, h = s->setup.height;
	void *frame = calloc((size_t)w * h * 4 + 1, 1);
	s->frames_shown++;
	if (s->overlay)
		s->overlay(s->overlay_param, 0, 0, w, h, w * 4, frame, NULL);
	if (s->player.is_recording && s->encode)
		s->encode(s->encode_param, 0, 0, w, h, w * 4, frame, NULL);
	free(frame);
}

int32_t speedlive_start_cs(session *s, int32_t action_bit)
{
	fprintf(stderr, "speedlive_start %p action_bit=%d\n", (void *)s, action_bit);
	if (!s)
		return -1;
	s->action |= 1 << action_bit;
	if (action_bit == PLAYBACK_BIT || action_bit == PLAYBACK_STREAMING_BIT)
		s->player.state = 1;
	if (action_bit == RECORD_BIT) {
		const char *dir = s->record.directory_path, *name = s->record.file_name ? s->record.file_name : "";
		snprintf(s->record_path, sizeof s->record_path, "%s%s%s", dir, *dir ? "/" : "", name);
		if (s->record_file)
			fclose(s->record_file);
		s->record_file = fopen(s->record_path, "wb");
		s->record_bytes = 0;
		s->player.is_recording = s->record_file != NULL;
	}
	show_blank_frame(s);
	return 0;
}

void speedlive_stop_cs(session *s, int32_t action_bit)
{
	fprintf(stderr, "speedlive_stop %p action_bit=%d\n", (void *)s, action_bit);
	if (!s)
		return;
	s->action &= ~(1 << action_bit);
	if (action_bit == PLAYBACK_BIT || action_bit == PLAYBACK_STREAMING_BIT)
		s->player.state = 0;
	if (action_bit == RECORD_BIT && s->record_file) {
		fclose(s->record_file);
		s->record_file = NULL;
		s->player.is_recording = 0;
	}
}

int32_t speedlive_set_playback_param_cs(session *s, playback_setup_t *p)
{
	fprintf(stderr, "speedlive_set_playback_param %p file_name=%.200s direction=%d speed=%d protocol=%d port=%d\n",
		(void *)s, p->file_name, p->direction, p->speed, p->protocol, p->port);
	if (!s)
		return -1;
	s->playback = *p;
	s->player.direction = p->direction;
	s->player.speed = p->speed;
	s->player.type = p->protocol;
	memcpy(s->player.full_file_name, p->file_name, FILE_NAME_LENGTH);
	return 0;
}

int32_t speedlive_set_streaming_param_cs(session *s, streaming_setup_t *p)
{
	fprintf(stderr, "speedlive_set_streaming_param %p port=%d protocol=%d rtsp_url=%s rtsp_sdp=%s rtsp_port=%d\n",
		(void *)s, p->port, p->protocol, text(p->rtsp_url), text(p->rtsp_sdp), p->rtsp_port);
	if (!s)
		return -1;
	free(s->streaming.rtsp_url);
	free(s->streaming.rtsp_sdp);
	s->streaming = *p;
	s->streaming.rtsp_url = copy(p->rtsp_url);
	s->streaming.rtsp_sdp = copy(p->rtsp_sdp);
	return 0;
}

int32_t speedlive_set_record_param_cs(session *s, record_setup_t *p)
{
	fprintf(stderr, "speedlive_set_record_param %p directory_path=%.200s file_name=%s time_seconds=%d\n",
		(void *)s, p->directory_path, text(p->file_name), p->time_seconds);
	if (!s)
		return -1;
	free(s->record.file_name);
	s->record = *p;
	s->record.directory_path[FILE_NAME_LENGTH - 1] = '\0';
	s->record.file_name = copy(p->file_name);
	return 0;
}

int32_t speedlive_set_data_param_cs(session *s, data_setup_t *p)
{
	fprintf(stderr, "speedlive_set_data_param %p is_send_by_eth=%d is_save_by_file=%d port=%d file_name=%s\n",
		(void *)s, p->is_send_by_eth, p->is_save_by_file, p->port, text(p->file_name));
	if (!s)
		return -1;
	free(s->data.file_name);
	s->data = *p;
	s->data.file_name = copy(p->file_name);
	if (p->is_save_by_file && p->file_name) {
		FILE *f = fopen(p->file_name, "wb"); /* empty: there is no data stream to save */
		if (f)
			fclose(f);
	}
	return 0;
}

int32_t speedlive_switch_dispatch_cs(session *s, int32_t dispatch_src)
{
	fprintf(stderr, "speedlive_switch_dispatch %p dispatch_src=%d\n", (void *)s, dispatch_src);
	if (!s)
		return -1;
	s->active_app = dispatch_src;
	return 0;
}

int32_t speedlive_get_action_cs(void)
{
	int32_t action = opened ? opened->action : 0;
	fprintf(stderr, "speedlive_get_action -> %d\n", action);
	return action;
}

void speedlive_get_dll_ver_cs(int32_t *dll_ver)
{
	fprintf(stderr, "speedlive_get_dll_ver -> %d\n", STUB_VERSION);
	*dll_ver = STUB_VERSION;
}

void speedlive_setup_port_cs(session *s, int32_t port)
{
	fprintf(stderr, "speedlive_setup_port %p port=%d\n", (void *)s, port);
	if (s)
		s->port = port;
}

void speedlive_get_info_cs(session *s, speedlive_info_t *info, int32_t reset)
{
	fprintf(stderr, "speedlive_get_info %p reset=%d\n", (void *)s, reset);
	if (!s)
		return;
	memset(info, 0, sizeof *info);
	info->action_bit = s->action;
	info->inp_width = s->setup.width;
	info->inp_height = s->setup.height;
	info->active_app = s->active_app;
	info->stream_info.protocol = s->streaming.protocol;
	info->stream_info.inp_disp_frames = s->frames_shown;
	info->player_info = s->player;
	info->record_info.file_name = s->record_path;
	info->record_info.kb_size = (int32_t)(s->record_bytes / 1024);
	info->pb_stream_info.protocol = s->playback.protocol;
	info->pb_stream_info.frame_count = s->frames_shown;
	if (reset)
		s->frames_shown = 0;
}

int32_t speedlive_get_tag_by_i_cs(session *s, int32_t tag_i)
{
	fprintf(stderr, "speedlive_get_tag_by_i %p tag_i=%d\n", (void *)s, tag_i);
	if (!s)
		return -1;
	return tag_i >= 0 && tag_i < s->tag_count ? s->tags[tag_i] : -1;
}

void speedlive_get_plbck_status_cs(session *s, sdx_player_status_t *status)
{
	fprintf(stderr, "speedlive_get_plbck_status %p\n", (void *)s);
	if (s)
		*status = s->player;
}

void speedlive_set_event_cs(session *s, playback_event_t *e)
{
	fprintf(stderr, "speedlive_set_event %p event_type=%d sec=%d dir=%d speed=%d\n",
		(void *)s, e->event_type, e->sec, e->dir, e->speed);
	if (!s)
		return;
	if (e->event_type == SEEK_EVENT)
		s->player.second = e->sec;
	if (e->event_type == PLAYBACK_TAG_EVENT || e->event_type == RECORD_TAG_EVENT) {
		s->tags = realloc(s->tags, (s->tag_count + 1) * sizeof *s->tags);
		s->tags[s->tag_count++] = e->sec;
	}
	if (e->event_type == UPDATE_EVENT) {
		s->player.direction = e->dir;
		s->player.speed = e->speed;
	}
}

void speedlive_register_user_overlay_cs(session *s, notify_t func, void *callback_param)
{
	fprintf(stderr, "speedlive_register_user_overlay %p func=%p callback_param=%p\n",
		(void *)s, (void *)func, callback_param);
	if (!s)
		return;
	s->overlay = func;
	s->overlay_param = callback_param;
}

void speedlive_register_record_encode_frame_cs(session *s, notify_t callback, void *callback_param,
					       notify_t index_func)
{
	fprintf(stderr, "speedlive_register_record_encode_frame %p callback=%p callback_param=%p index_func=%p\n",
		(void *)s, (void *)callback, callback_param, (void *)index_func);
	if (!s)
		return;
	s->encode = callback;
	s->encode_param = callback_param;
	s->index_func = index_func;
}

void speedlive_put_encode_frame_cs(session *s, void *enc_frame, int32_t enc_frame_size)
{
	fprintf(stderr, "speedlive_put_encode_frame %p enc_frame=%p enc_frame_size=%d\n",
		(void *)s, enc_frame, enc_frame_size);
	if (!s || !s->record_file)
		return;
	s->record_bytes += (long)fwrite(enc_frame, 1, (size_t)enc_frame_size, s->record_file);
	if (s->index_func)
		s->index_func(s->encode_param, 0, 0, s->setup.width, s->setup.height, enc_frame_size,
			      enc_frame, NULL);
}
