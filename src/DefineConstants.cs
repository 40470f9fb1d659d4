/*
 * Holds the fixed length of the inline character buffers in the interop structures.
 */
using System;

namespace speedlive_cs_dll
{
	static class DefineConstants
	{
		public const Int32 playback_file_name_length = 200;
	}
}
