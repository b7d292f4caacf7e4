/*
 * Reads and writes fields of native message objects and library containers by adding fixed byte
 * offsets to raw pointers, with every pointer read and stored as a 32-bit word. Getters return
 * stored values. Presence checks and setters test or raise bits in a per-object presence word. The
 * Mutable methods raise that bit and then create the child object on first use, so later getters
 * see it. Container helpers give list sizes, head nodes, tree links, iterators and node release,
 * and a few wrap strings, streams, byte buffers and callable holders. No pointer is checked, so
 * callers must pass live objects of the stated type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using string_t = global::std.basic_string<sbyte, global::std.char_traits<sbyte>, global::std.allocator<sbyte>>;

internal unsafe partial class Module1
{

	/// <summary>
	/// Returns the pointer held at offset 12 as it is, with no fallback object when it is zero.
	/// </summary>
	internal static string_t* UserCompanyDataValue(syncer.User_CompanyData* f)
	{
		return (string_t*)*(int*)((IntPtr)f + 12);
	}

	/// <summary>
	/// True when bit 0x2000000 of the presence word at offset 480 is set; the pointer at offset 364
	/// is not examined.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool UserHasCompanyData(syncer.User* f)
	{
		return (*(int*)((IntPtr)f + 480) & 0x2000000) != 0;
	}

	internal static syncer.User_CompanyData* UserCompanyData(syncer.User* f)
	{
		uint num = (uint)*(int*)((IntPtr)f + 364);
		// A zero pointer at offset 364 falls back to the word at the same offset of avm, so the
		// result is zero only when both words are zero; a stored nonzero pointer is returned
		// unchanged.
		uint result = (num != 0) ? num : (uint)*(int*)((IntPtr)avm + 364);
		return (syncer.User_CompanyData*)result;
	}

	/// <summary>
	/// Bit 1 of the word at offset 40 marks the value held at offset 8 as present.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TransientSectionsHasValue(syncer.TransientSections* f)
	{
		return (*(int*)((IntPtr)f + 40) & 0x1) != 0;
	}

	internal static string_t* TransientSectionsValue(syncer.TransientSections* f)
	{
		return (string_t*)*(int*)((IntPtr)f + 8);
	}

	/// <summary>
	/// The list object starts at offset 392 and its count is the word at 396, four bytes into it.
	/// </summary>
	internal static int PayloadFirstListSize(syncer.Payload* f)
	{
		return *(int*)((IntPtr)f + 396);
	}

	/// <summary>
	/// Returns the same address as MutablePayloadFirstList, so both give write access to the list.
	/// </summary>
	internal static google.protobuf.lo* PayloadFirstList(syncer.Payload* f)
	{
		return (google.protobuf.lo*)((IntPtr)f + 392);
	}

	internal static google.protobuf.lo* MutablePayloadFirstList(syncer.Payload* f)
	{
		return (google.protobuf.lo*)((IntPtr)f + 392);
	}

	/// <summary>
	/// Same layout as the first list: the object is at offset 408 and its count at 412.
	/// </summary>
	internal static int PayloadSecondListSize(syncer.Payload* f)
	{
		return *(int*)((IntPtr)f + 412);
	}

	internal static google.protobuf.lp* PayloadSecondList(syncer.Payload* f)
	{
		return (google.protobuf.lp*)((IntPtr)f + 408);
	}

	internal static google.protobuf.lp* MutablePayloadSecondList(syncer.Payload* f)
	{
		return (google.protobuf.lp*)((IntPtr)f + 408);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool PayloadHasTransientSections(syncer.Payload* f)
	{
		// Tests bit 0x4000000 of the presence word at offset 588.
		return (*(int*)((IntPtr)f + 588) & 0x4000000) != 0;
	}

	internal static syncer.TransientSections* PayloadTransientSections(syncer.Payload* f)
	{
		uint num = (uint)*(int*)((IntPtr)f + 424);
		// Falls back to offset 424 of avl when the payload's own word is zero, the same rule used
		// for the other sub-objects.
		uint result = (num != 0) ? num : (uint)*(int*)((IntPtr)avl + 424);
		return (syncer.TransientSections*)result;
	}

	internal static int PayloadNumber(syncer.Payload* f)
	{
		return *(int*)((IntPtr)f + 432);
	}

	/// <summary>
	/// Only raises bit 64 in the presence word at offset 132; the pointer at offset 88 is not
	/// allocated or changed.
	/// </summary>
	internal static void ChangesDataSetHasPayload(syncer.ChangesData* f)
	{
		*(int*)((IntPtr)f + 132) |= 64;
	}

	internal static syncer.Payload* MutableChangesDataPayload(syncer.ChangesData* f)
	{
		*(int*)((IntPtr)f + 132) |= 64;
		// The bit above is raised before allocation, so it stays set even if the steps below
		// throw. The payload is created only on the first call; later calls return the stored
		// pointer, so every caller shares one object.
		if (*(int*)((IntPtr)f + 88) == 0)
		{
			// Requests 600 bytes and hands the block to del, whose return value becomes the stored
			// pointer.
			syncer.Payload* ptr = (syncer.Payload*)@new(600u);
			// flag stays false only when del throws; the finally block then deletes the block and
			// the exception continues, so nothing is written to offset 88.
			bool flag = false;
			syncer.Payload* result;
			try
			{
				if (ptr != null)
				{
					result = del(ptr);
					flag = true;
				}
				else
				{
					// When @new returns null, zero is stored and returned, and the next call tries
					// the allocation again.
					result = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
			*(int*)((IntPtr)f + 88) = (int)result;
		}
		return (syncer.Payload*)*(int*)((IntPtr)f + 88);
	}

	internal static string_t* NotificationMessageText(syncer.Notification_Message* f)
	{
		return (string_t*)*(int*)((IntPtr)f + 8);
	}

	internal static string_t* NotificationId(syncer.Notification* f)
	{
		return (string_t*)*(int*)((IntPtr)f + 8);
	}

	internal static int NotificationNumber(syncer.Notification* f)
	{
		return *(int*)((IntPtr)f + 16);
	}

	/// <summary>
	/// The word at offset 44 is cast to the enum with no range check, so numbers outside its
	/// members pass through.
	/// </summary>
	internal static syncer.Notification_Type NotificationType(syncer.Notification* f)
	{
		return (syncer.Notification_Type)(*(int*)((IntPtr)f + 44));
	}

	internal static string_t* NotificationTextA(syncer.Notification* f)
	{
		return (string_t*)*(int*)((IntPtr)f + 20);
	}

	internal static string_t* NotificationTextB(syncer.Notification* f)
	{
		return (string_t*)*(int*)((IntPtr)f + 24);
	}

	internal static string_t* NotificationTextC(syncer.Notification* f)
	{
		return (string_t*)*(int*)((IntPtr)f + 28);
	}

	internal static syncer.Notification_Message* NotificationMessage(syncer.Notification* f)
	{
		uint num = (uint)*(int*)((IntPtr)f + 32);
		// A zero pointer at offset 32 falls back to the same offset of avn.
		uint result = (num != 0) ? num : (uint)*(int*)((IntPtr)avn + 32);
		return (syncer.Notification_Message*)result;
	}

	internal static string_t* NotificationTextD(syncer.Notification* f)
	{
		return (string_t*)*(int*)((IntPtr)f + 40);
	}

	/// <summary>
	/// The word at offset 44 holds one bit per field: 1 level, 2 text, 4 number, 8 the fourth
	/// field, 16 source and 32 time.
	/// </summary>
	internal static void LogMessageSetHasLevel(syncer.LogMessage* f)
	{
		*(int*)((IntPtr)f + 44) |= 1;
	}

	internal static syncer.LogMessage_Level LogMessageLevel(syncer.LogMessage* f)
	{
		return (syncer.LogMessage_Level)(*(int*)((IntPtr)f + 12));
	}

	/// <summary>
	/// Raises bit 1 before writing, so a later presence test reports the level even when value is
	/// zero.
	/// </summary>
	internal static void SetLogMessageLevel(syncer.LogMessage* f, syncer.LogMessage_Level value)
	{
		*(int*)((IntPtr)f + 44) |= 1;
		*(int*)((IntPtr)f + 12) = (int)value;
	}

	internal static void LogMessageSetHasText(syncer.LogMessage* f)
	{
		*(int*)((IntPtr)f + 44) |= 2;
	}

	/// <summary>
	/// No setter for the text exists here; presence must be marked separately with
	/// LogMessageSetHasText.
	/// </summary>
	internal static string_t* LogMessageText(syncer.LogMessage* f)
	{
		return (string_t*)*(int*)((IntPtr)f + 8);
	}

	internal static void LogMessageSetHasNumber(syncer.LogMessage* f)
	{
		*(int*)((IntPtr)f + 44) |= 4;
	}

	internal static int LogMessageNumber(syncer.LogMessage* f)
	{
		return *(int*)((IntPtr)f + 16);
	}

	/// <summary>
	/// Raises bit 4 and writes the 32-bit number at offset 16.
	/// </summary>
	internal static void SetLogMessageNumber(syncer.LogMessage* f, int value)
	{
		*(int*)((IntPtr)f + 44) |= 4;
		*(int*)((IntPtr)f + 16) = value;
	}

	internal static void LogMessageSetHasFourthField(syncer.LogMessage* f)
	{
		*(int*)((IntPtr)f + 44) |= 8;
	}

	internal static void LogMessageSetHasSource(syncer.LogMessage* f)
	{
		*(int*)((IntPtr)f + 44) |= 16;
	}

	internal static string_t* LogMessageSource(syncer.LogMessage* f)
	{
		return (string_t*)*(int*)((IntPtr)f + 24);
	}

	internal static void LogMessageSetHasTime(syncer.LogMessage* f)
	{
		*(int*)((IntPtr)f + 44) |= 32;
	}

	/// <summary>
	/// The time is a 64-bit value at offset 32, unlike the 32-bit fields, and bit 32 marks it
	/// present.
	/// </summary>
	internal static void SetLogMessageTime(syncer.LogMessage* f, long value)
	{
		*(int*)((IntPtr)f + 44) |= 32;
		*(long*)((IntPtr)f + 32) = value;
	}

	/// <summary>
	/// Bit 1 of the word at offset 12 marks the changes object at offset 4.
	/// </summary>
	internal static void UpdateFromNetworkSetHasChanges(proto.bridge.ToJs_UpdateFromNetwork* f)
	{
		*(int*)((IntPtr)f + 12) |= 1;
	}

	internal static syncer.ChangesData* MutableUpdateFromNetworkChanges(proto.bridge.ToJs_UpdateFromNetwork* f)
	{
		*(int*)((IntPtr)f + 12) |= 1;
		// Same lazy creation as MutableChangesDataPayload: 136 bytes built by deo and stored at
		// offset 4, with a failed build freeing the block.
		if (*(int*)((IntPtr)f + 4) == 0)
		{
			syncer.ChangesData* ptr = (syncer.ChangesData*)@new(136u);
			bool flag = false;
			syncer.ChangesData* result;
			try
			{
				if (ptr != null)
				{
					result = deo(ptr);
					flag = true;
				}
				else
				{
					result = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
			*(int*)((IntPtr)f + 4) = (int)result;
		}
		return (syncer.ChangesData*)*(int*)((IntPtr)f + 4);
	}

	internal static void UpdateUnsavedChangesSetHasStatus(proto.bridge.ToJs_UpdateUnsavedChanges* f)
	{
		*(int*)((IntPtr)f + 16) |= 2;
	}

	internal static syncer.UnsavedChanges* MutableUpdateUnsavedChangesStatus(proto.bridge.ToJs_UpdateUnsavedChanges* f)
	{
		*(int*)((IntPtr)f + 16) |= 2;
		// Lazily creates a 32-byte object through dee and stores it at offset 4; bit 2 of the word
		// at offset 16 is raised first.
		if (*(int*)((IntPtr)f + 4) == 0)
		{
			syncer.UnsavedChanges* ptr = (syncer.UnsavedChanges*)@new(32u);
			bool flag = false;
			syncer.UnsavedChanges* result;
			try
			{
				if (ptr != null)
				{
					result = dee(ptr);
					flag = true;
				}
				else
				{
					result = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
			*(int*)((IntPtr)f + 4) = (int)result;
		}
		return (syncer.UnsavedChanges*)*(int*)((IntPtr)f + 4);
	}

	/// <summary>
	/// ToJs keeps two presence words: offset 196 holds the op bit 1, and offset 200 holds bits 32,
	/// 512 and 8192 for its sub-objects.
	/// </summary>
	internal static void ToJsSetHasOp(proto.bridge.ToJs* f)
	{
		*(int*)((IntPtr)f + 196) |= 1;
	}

	/// <summary>
	/// The op value is written at offset 188 after its bit is raised.
	/// </summary>
	internal static void SetToJsOp(proto.bridge.ToJs* f, proto.bridge.ToJs_Op value)
	{
		*(int*)((IntPtr)f + 196) |= 1;
		*(int*)((IntPtr)f + 188) = (int)value;
	}

	internal static void ToJsSetHasUpdateFromNetwork(proto.bridge.ToJs* f)
	{
		*(int*)((IntPtr)f + 200) |= 32;
	}

	internal static proto.bridge.ToJs_UpdateFromNetwork* MutableToJsUpdateFromNetwork(proto.bridge.ToJs* f)
	{
		*(int*)((IntPtr)f + 200) |= 32;
		// Creates on first use a 16-byte object through ddq and stores it at offset 148.
		if (*(int*)((IntPtr)f + 148) == 0)
		{
			proto.bridge.ToJs_UpdateFromNetwork* ptr = (proto.bridge.ToJs_UpdateFromNetwork*)@new(16u);
			bool flag = false;
			proto.bridge.ToJs_UpdateFromNetwork* result;
			try
			{
				if (ptr != null)
				{
					result = ddq(ptr);
					flag = true;
				}
				else
				{
					result = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
			*(int*)((IntPtr)f + 148) = (int)result;
		}
		return (proto.bridge.ToJs_UpdateFromNetwork*)*(int*)((IntPtr)f + 148);
	}

	internal static void ToJsSetHasTransientSections(proto.bridge.ToJs* f)
	{
		*(int*)((IntPtr)f + 200) |= 512;
	}

	/// <summary>
	/// -513 is the complement of 512, so only bit 512 is cleared: a word of 544 (512 plus 32)
	/// becomes 32.
	/// </summary>
	internal static void ToJsClearHasTransientSections(proto.bridge.ToJs* f)
	{
		*(int*)((IntPtr)f + 200) &= -513;
	}

	internal static syncer.TransientSections* ReleaseToJsTransientSections(proto.bridge.ToJs* f)
	{
		*(int*)((IntPtr)f + 200) &= -513;
		// The pointer at offset 164 is handed to the caller and the field zeroed, so the message
		// no longer refers to it; the result is null when nothing was stored. The presence bit is
		// cleared first.
		int result = *(int*)((IntPtr)f + 164);
		*(int*)((IntPtr)f + 164) = 0;
		return (syncer.TransientSections*)result;
	}

	internal static void ToJsSetHasUpdateUnsavedChanges(proto.bridge.ToJs* f)
	{
		*(int*)((IntPtr)f + 200) |= 8192;
	}

	internal static proto.bridge.ToJs_UpdateUnsavedChanges* MutableToJsUpdateUnsavedChanges(proto.bridge.ToJs* f)
	{
		*(int*)((IntPtr)f + 200) |= 8192;
		// Creates on first use a 20-byte object through ddp and stores it at offset 180.
		if (*(int*)((IntPtr)f + 180) == 0)
		{
			proto.bridge.ToJs_UpdateUnsavedChanges* ptr = (proto.bridge.ToJs_UpdateUnsavedChanges*)@new(20u);
			bool flag = false;
			proto.bridge.ToJs_UpdateUnsavedChanges* result;
			try
			{
				if (ptr != null)
				{
					result = ddp(ptr);
					flag = true;
				}
				else
				{
					result = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
			*(int*)((IntPtr)f + 180) = (int)result;
		}
		return (proto.bridge.ToJs_UpdateUnsavedChanges*)*(int*)((IntPtr)f + 180);
	}

	/// <summary>
	/// The word at offset 52 holds the request's presence bits 1 through 32, one per field.
	/// </summary>
	internal static void FrameRequestSetHasFirstField(proto.handlers.GetElementFrame_Request* f)
	{
		*(int*)((IntPtr)f + 52) |= 1;
	}

	internal static void FrameRequestSetHasFlag(proto.handlers.GetElementFrame_Request* f)
	{
		*(int*)((IntPtr)f + 52) |= 2;
	}

	/// <summary>
	/// Only the flag has a setter that also writes its value, a single byte at offset 24.
	/// </summary>
	internal static void SetFrameRequestFlag(proto.handlers.GetElementFrame_Request* f, [MarshalAs(UnmanagedType.U1)] bool value)
	{
		*(int*)((IntPtr)f + 52) |= 2;
		*(bool*)((IntPtr)f + 24) = value;
	}

	internal static void FrameRequestSetHasThirdField(proto.handlers.GetElementFrame_Request* f)
	{
		*(int*)((IntPtr)f + 52) |= 4;
	}

	internal static void FrameRequestSetHasFourthField(proto.handlers.GetElementFrame_Request* f)
	{
		*(int*)((IntPtr)f + 52) |= 8;
	}

	internal static void FrameRequestSetHasFifthField(proto.handlers.GetElementFrame_Request* f)
	{
		*(int*)((IntPtr)f + 52) |= 16;
	}

	internal static void FrameRequestSetHasSixthField(proto.handlers.GetElementFrame_Request* f)
	{
		*(int*)((IntPtr)f + 52) |= 32;
	}

	internal static void AddFrameRequestValue(proto.handlers.GetElementFrame_Request* f, string_t* value)
	{
		// cjs is applied to the repeated field at offset 32, and its result goes to ayp with
		// value, start 0 and count uint.MaxValue.
		ayp(cjs((google.protobuf.@internal.RepeatedPtrFieldBase*)((IntPtr)f + 32)), value, 0u, uint.MaxValue);
	}

	/// <summary>
	/// The response keeps two string pointers, at offsets 4 and 8, returned without a fallback.
	/// </summary>
	internal static string_t* FrameResponseFirstText(proto.handlers.GetElementFrame_Response* f)
	{
		return (string_t*)*(int*)((IntPtr)f + 4);
	}

	internal static string_t* FrameResponseSecondText(proto.handlers.GetElementFrame_Response* f)
	{
		return (string_t*)*(int*)((IntPtr)f + 8);
	}

	internal static syncer.Payload* SyncerResponsePayload(proto.api.SyncerResponse* f)
	{
		uint num = (uint)*(int*)((IntPtr)f + 12);
		// A zero payload pointer at offset 12 falls back to the same offset of avk.
		uint result = (num != 0) ? num : (uint)*(int*)((IntPtr)avk + 12);
		return (syncer.Payload*)result;
	}

	internal static syncer.Handlers* ApplicationHandlers(syncer.Application* f)
	{
		return (syncer.Handlers*)*(int*)((IntPtr)f + 24);
	}

	internal static void Abort()
	{
		// The C runtime abort ends the process, so this method never returns.
		abort();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ChangesFirstFlag(syncer.Changes* f)
	{
		// Any nonzero byte at offset 124 counts as true; the second flag is the next byte, at 125.
		return *(sbyte*)((IntPtr)f + 124) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ChangesSecondFlag(syncer.Changes* f)
	{
		return *(sbyte*)((IntPtr)f + 125) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ChangesIsEmpty(syncer.Changes* f, [MarshalAs(UnmanagedType.U1)] bool ignore_presence)
	{
		// All seven fields must be zero for the changes to be empty: the words at 88, 36, 44 and
		// 52, the bytes at 124 and 125, and the signed count at 560, where a negative count also
		// passes. The unsigned test on the word at 52 matches zero only.
		if (*(int*)((IntPtr)f + 88) == 0 && *(int*)((IntPtr)f + 36) == 0 && *(int*)((IntPtr)f + 44) == 0 && *(byte*)((IntPtr)f + 124) == 0 && *(int*)((IntPtr)f + 560) <= 0 && (uint)*(int*)((IntPtr)f + 52) <= 0u && *(byte*)((IntPtr)f + 125) == 0)
		{
			// With ignore_presence true the four words at 96, 104, 112 and 120 are skipped; with
			// false any nonzero one makes the result false, so a value of 3 at 104 alone returns
			// false.
			if (ignore_presence)
			{
				return true;
			}
			return *(int*)((IntPtr)f + 96) == 0 && *(int*)((IntPtr)f + 104) == 0 && *(int*)((IntPtr)f + 112) == 0 && *(int*)((IntPtr)f + 120) == 0;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ChangesIsEmpty(syncer.Changes* f)
	{
		// Passes true, so the four words checked last never affect the result.
		return ChangesIsEmpty(f, true);
	}

	/// <summary>
	/// These delegate handlers have empty bodies, so a call with saving flags, notifications or
	/// unsaved-change status has no effect here.
	/// </summary>
	internal static void OnSavingPayloads(syncer.Delegate* f, [MarshalAs(UnmanagedType.U1)] bool saving_payloads)
	{
	}

	internal static void OnNotifications(syncer.Delegate* f, google.protobuf.ls* notifications)
	{
	}

	internal static void OnUnsavedChanges(syncer.Delegate* f, syncer.UnsavedChanges* status)
	{
	}

	internal static syncer.Presence* DatabasePresence(syncer.Database* f)
	{
		return (syncer.Presence*)*(int*)((IntPtr)f + 68);
	}

	internal static syncer.LocalIndexes* DatabaseLocalIndexes(syncer.Database* f)
	{
		return (syncer.LocalIndexes*)*(int*)((IntPtr)f + 72);
	}

	/// <summary>
	/// Reinterprets the database address itself as a string, so the string is taken to sit at
	/// offset 0.
	/// </summary>
	internal static string_t* DatabaseText(syncer.Database* f)
	{
		return (string_t*)f;
	}

	internal static void* DestroyDatabase(syncer.Database* f, uint flags)
	{
		// deu always runs; bit 0 of flags decides whether the memory is also released. The returned
		// pointer equals f even after its memory is deleted.
		deu(f);
		if ((flags & 1u) != 0)
		{
			delete(f);
		}
		return f;
	}

	internal static int CompareStrings(string_t* f, string_t* _Right)
	{
		sbyte* ptr;
		uint num = (uint)*(int*)((IntPtr)_Right + 16);
		// A capacity word of 16 or more at offset 20 means the characters live in a separate block
		// whose address is the first word; otherwise they sit inline at the start of the string
		// object.
		if ((uint)*(int*)((IntPtr)_Right + 20) >= 16)
		{
			ptr = (sbyte*)*(int*)_Right;
		}
		else
		{
			ptr = (sbyte*)_Right;
		}
		// Compares all of f, from position 0 for the length at its offset 16, with num characters
		// of _Right; the sign of the result is whatever bxw returns.
		return bxw(f, 0u, (uint)*(int*)((IntPtr)f + 16), ptr, num);
	}

	internal static syncer.Handlers* DereferenceHandlers(std.yj* f)
	{
		return (syncer.Handlers*)*(int*)f;
	}

	/// <summary>
	/// Each of these containers keeps its element count at offset 4, so zero means empty; the Size
	/// overloads read the same word.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsEmpty(std.yk* f)
	{
		return *(int*)((IntPtr)f + 4) == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsEmpty(std.yl* f)
	{
		return *(int*)((IntPtr)f + 4) == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsEmpty(std.ym* f)
	{
		return *(int*)((IntPtr)f + 4) == 0;
	}

	internal static uint Size(std.yn* f)
	{
		return (uint)*(int*)((IntPtr)f + 4);
	}

	internal static msclr.interop.details.char_buffer<sbyte>* AllocateBuffer(msclr.interop.details.char_buffer<sbyte>* f, uint _size)
	{
		*(int*)f = (int)dff(_size);
		return f;
	}

	internal static void FreeBuffer(msclr.interop.details.char_buffer<sbyte>* f)
	{
		// Frees through dai the pointer in the first word; after BufferRelease that word is zero.
		dai((sbyte*)*(int*)f);
	}

	internal static sbyte* BufferGet(msclr.interop.details.char_buffer<sbyte>* f)
	{
		return (sbyte*)*(int*)f;
	}

	internal static sbyte* BufferRelease(msclr.interop.details.char_buffer<sbyte>* f)
	{
		// The pointer is returned and the holder's word zeroed, so a later FreeBuffer does not
		// reach the returned block.
		int result = *(int*)f;
		*(int*)f = 0;
		return (sbyte*)result;
	}

	internal static google.protobuf.@internal.yu* IncrementIterator(google.protobuf.@internal.yu* f)
	{
		*(int*)f += 4;
		return f;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsNotEqual(google.protobuf.@internal.yu* f, google.protobuf.@internal.yu* x)
	{
		return *(int*)f != *(int*)x;
	}

	internal static void OpenStream(std.ve* f, string_t* _Str, int _Mode, int _Prot)
	{
		sbyte* ptr = (sbyte*)_Str;
		// Picks the character pointer by the same capacity rule as CompareStrings before passing
		// it, with mode and protection, to bys.
		if ((uint)*(int*)((IntPtr)_Str + 20) >= 16)
		{
			ptr = (sbyte*)*(int*)_Str;
		}
		bys(f, ptr, _Mode, _Prot);
	}

	[SpecialName]
	internal static std.yf* CopyPointer(std.yf* f, std.yf* _Other)
	{
		*(int*)f = 0;
		*(int*)((IntPtr)f + 4) = 0;
		// The first two words are zeroed before cil copies _Other into f, so f starts empty
		// whatever it held.
		cil((std.zr*)f, (std.zr*)_Other);
		return f;
	}

	internal static void FreePointer(std.yf* f)
	{
		// Only the word at offset 4 is checked and passed to bdr; zero there means nothing is
		// freed.
		uint num = (uint)*(int*)((IntPtr)f + 4);
		if (num != 0)
		{
			bdr(num);
		}
	}

	/// <summary>
	/// Each DeleteHead overload deletes the node whose address is the container's first word.
	/// </summary>
	internal static void DeleteHead(std.yv* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.yw* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.yx* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.yy* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.yz* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.za* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.zb* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.zc* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.zd* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.ze* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.zf* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.zg* f)
	{
		delete((void*)*(int*)f);
	}

	internal static uint Size(std.yk* f)
	{
		return (uint)*(int*)((IntPtr)f + 4);
	}

	internal static void DeleteHead(std.zi* f)
	{
		delete((void*)*(int*)f);
	}

	internal static uint Size(std.yl* f)
	{
		return (uint)*(int*)((IntPtr)f + 4);
	}

	internal static void DeleteHead(std.zj* f)
	{
		delete((void*)*(int*)f);
	}

	internal static uint Size(std.ym* f)
	{
		return (uint)*(int*)((IntPtr)f + 4);
	}

	internal static void DeleteHead(std.zk* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.zl* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.zm* f)
	{
		delete((void*)*(int*)f);
	}

	internal static void DeleteHead(std.zn* f)
	{
		delete((void*)*(int*)f);
	}

	internal static std.zp* InitFunction(std.zp* f)
	{
		*(int*)((IntPtr)f + 16) = 0;
		return f;
	}

	internal static void DestroyFunction(std.zp* f)
	{
		caa(f);
	}

	internal static std.zr* InitPointer(std.zr* f)
	{
		*(int*)f = 0;
		*(int*)((IntPtr)f + 4) = 0;
		return f;
	}

	internal static void FreePointer(std.zr* f)
	{
		uint num = (uint)*(int*)((IntPtr)f + 4);
		if (num != 0)
		{
			bdr(num);
		}
	}

	internal static std.xm* MakeIterator(std.yk* f, std.xm* n)
	{
		*(int*)n = *(int*)f;
		return n;
	}

	internal static void FreeNode(std.zi* f, std.zs* _Pnode)
	{
		// Releases only _Pnode; the container's count and links are not changed here.
		delete(_Pnode);
	}

	internal static std.zx* MakeIterator(std.yl* f, std.zx* n)
	{
		*(int*)n = *(int*)f;
		return n;
	}

	internal static void FreeNode(std.zj* f, std.zy* _Pnode)
	{
		delete(_Pnode);
	}

	internal static std.zz* MakeIterator(std.ym* f, std.zz* n)
	{
		*(int*)n = *(int*)f;
		return n;
	}

	internal static void FreeNode(std.zk* f, std.aaa* _Pnode)
	{
		delete(_Pnode);
	}

	internal static std.aab* MakeIterator(std.yn* f, std.aab* n)
	{
		*(int*)n = *(int*)f;
		return n;
	}

	internal static void FreeNode(std.zl* f, std.aac* _Pnode)
	{
		delete(_Pnode);
	}

	internal static std.aad* MakeIterator(std.yo* f, std.aad* n)
	{
		*(int*)n = *(int*)f;
		return n;
	}

	internal static void FreeNode(std.zm* f, std.aae* _Pnode)
	{
		delete(_Pnode);
	}

	internal static std.aaf* MakeIterator(std.yp* f, std.aaf* n)
	{
		*(int*)n = *(int*)f;
		return n;
	}

	internal static void FreeNode(std.zn* f, std.aag* _Pnode)
	{
		delete(_Pnode);
	}

	internal static void SetFunctionImpl(std.zp* f, std.aai* _Ptr)
	{
		*(int*)((IntPtr)f + 16) = (int)_Ptr;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool FunctionIsLocal(std.zp* f)
	{
		// True when the pointer at offset 16 equals f's own address, so the callable was placed
		// inside f itself.
		return *(int*)((IntPtr)f + 16) == (int)f;
	}

	internal static std.zs** HeadNode(std.yk* f)
	{
		return (std.zs**)*(int*)f;
	}

	internal static std.aaj* GetAllocator(std.zi* f, std.aaj* n)
	{
		// Returns n unchanged; nothing is read from f.
		return n;
	}

	internal static void Deallocate(std.aaj* f, std.zs* _Ptr, uint _Count)
	{
		// _Count is not used; exactly one node is deleted.
		delete(_Ptr);
	}

	/// <summary>
	/// Tree node links are left at offset 0, parent at 4 and right at 8; each method returns the
	/// link's address so callers can rewrite it.
	/// </summary>
	internal static std.zs** TreeLeft(std.zs* _Pnode)
	{
		return (std.zs**)_Pnode;
	}

	internal static std.zs** TreeParent(std.zs* _Pnode)
	{
		return (std.zs**)((IntPtr)_Pnode + 4);
	}

	internal static std.zs** TreeRight(std.zs* _Pnode)
	{
		return (std.zs**)((IntPtr)_Pnode + 8);
	}

	internal static std.zy** HeadNode(std.yl* f)
	{
		return (std.zy**)*(int*)f;
	}

	internal static std.aal* GetAllocator(std.zj* f, std.aal* n)
	{
		return n;
	}

	internal static void Deallocate(std.aal* f, std.zy* _Ptr, uint _Count)
	{
		delete(_Ptr);
	}

	internal static std.zy** TreeLeft(std.zy* _Pnode)
	{
		return (std.zy**)_Pnode;
	}

	internal static std.zy** TreeParent(std.zy* _Pnode)
	{
		return (std.zy**)((IntPtr)_Pnode + 4);
	}

	internal static std.zy** TreeRight(std.zy* _Pnode)
	{
		return (std.zy**)((IntPtr)_Pnode + 8);
	}

	internal static std.aaa** HeadNode(std.ym* f)
	{
		return (std.aaa**)*(int*)f;
	}

	internal static std.aan* GetAllocator(std.zk* f, std.aan* n)
	{
		return n;
	}

	internal static void Deallocate(std.aan* f, std.aaa* _Ptr, uint _Count)
	{
		delete(_Ptr);
	}

	internal static std.aaa** TreeLeft(std.aaa* _Pnode)
	{
		return (std.aaa**)_Pnode;
	}

	internal static std.aaa** TreeParent(std.aaa* _Pnode)
	{
		return (std.aaa**)((IntPtr)_Pnode + 4);
	}

	internal static std.aaa** TreeRight(std.aaa* _Pnode)
	{
		return (std.aaa**)((IntPtr)_Pnode + 8);
	}

	internal static std.aac** HeadNode(std.yn* f)
	{
		return (std.aac**)*(int*)f;
	}

	internal static std.aap* GetAllocator(std.zl* f, std.aap* n)
	{
		return n;
	}

	internal static void Deallocate(std.aap* f, std.aac* _Ptr, uint _Count)
	{
		delete(_Ptr);
	}

	internal static std.aac** TreeLeft(std.aac* _Pnode)
	{
		return (std.aac**)_Pnode;
	}

	internal static std.aac** TreeParent(std.aac* _Pnode)
	{
		return (std.aac**)((IntPtr)_Pnode + 4);
	}

	internal static std.aac** TreeRight(std.aac* _Pnode)
	{
		return (std.aac**)((IntPtr)_Pnode + 8);
	}

	internal static std.aae** HeadNode(std.yo* f)
	{
		return (std.aae**)*(int*)f;
	}

	internal static std.aar* GetAllocator(std.zm* f, std.aar* n)
	{
		return n;
	}

	internal static void Deallocate(std.aar* f, std.aae* _Ptr, uint _Count)
	{
		delete(_Ptr);
	}

	internal static std.aae** TreeLeft(std.aae* _Pnode)
	{
		return (std.aae**)_Pnode;
	}

	internal static std.aae** TreeParent(std.aae* _Pnode)
	{
		return (std.aae**)((IntPtr)_Pnode + 4);
	}

	internal static std.aae** TreeRight(std.aae* _Pnode)
	{
		return (std.aae**)((IntPtr)_Pnode + 8);
	}

	internal static std.aag** HeadNode(std.yp* f)
	{
		return (std.aag**)*(int*)f;
	}

	internal static std.aat* GetAllocator(std.zn* f, std.aat* n)
	{
		return n;
	}

	internal static void Deallocate(std.aat* f, std.aag* _Ptr, uint _Count)
	{
		delete(_Ptr);
	}

	internal static std.aag** TreeLeft(std.aag* _Pnode)
	{
		return (std.aag**)_Pnode;
	}

	internal static std.aag** TreeParent(std.aag* _Pnode)
	{
		return (std.aag**)((IntPtr)_Pnode + 4);
	}

	internal static std.aag** TreeRight(std.aag* _Pnode)
	{
		return (std.aag**)((IntPtr)_Pnode + 8);
	}

	internal static std.xm* InitIterator(std.xm* f, std.zs* _Pnode, std.aak* _Plist)
	{
		*(int*)f = (int)_Pnode;
		return f;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsEqual(std.xm* f, std.xm* _Right)
	{
		// Equal when both iterators hold the same node address, which is how the end of a walk is
		// detected.
		return *(int*)f == *(int*)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsNotEqual(std.xm* f, std.xm* _Right)
	{
		return *(int*)f != *(int*)_Right;
	}

	internal static std.zx* InitIterator(std.zx* f, std.zy* _Pnode, std.aam* _Plist)
	{
		*(int*)f = (int)_Pnode;
		return f;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsEqual(std.xn* f, std.xn* _Right)
	{
		return *(int*)f == *(int*)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsNotEqual(std.xn* f, std.xn* _Right)
	{
		return *(int*)f != *(int*)_Right;
	}

	internal static std.zz* InitIterator(std.zz* f, std.aaa* _Pnode, std.aao* _Plist)
	{
		*(int*)f = (int)_Pnode;
		return f;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsEqual(std.xo* f, std.xo* _Right)
	{
		return *(int*)f == *(int*)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsNotEqual(std.xo* f, std.xo* _Right)
	{
		return *(int*)f != *(int*)_Right;
	}

	internal static std.aab* InitIterator(std.aab* f, std.aac* _Pnode, std.aaq* _Plist)
	{
		*(int*)f = (int)_Pnode;
		return f;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsEqual(std.xp* f, std.xp* _Right)
	{
		return *(int*)f == *(int*)_Right;
	}
}
