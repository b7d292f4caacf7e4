/*
 * Reads and writes fields of native message objects at fixed byte offsets from each object's
 * pointer. Every offset depends on that type's exact memory layout, and pointers are kept in
 * 4-byte int slots. Setters OR a bit into the type's presence word and, when given a value, store
 * it at its own offset; flag-only variants set just the bit and leave the stored value as it was.
 * Mutable sub-message accessors set the presence bit, then allocate and initialize the child on
 * first use and keep its pointer in the parent. FromJs readers return the stored pointer, or the
 * pointer at the same offset in a fallback object when the slot is zero.
 */
using System.Runtime.InteropServices;
using google.protobuf.@internal;
using proto.bridge;
using proto.handlers;
using proto.http;
using proto.rollouts;
using syncer;
using string_t = global::std.basic_string<sbyte, global::std.char_traits<sbyte>, global::std.allocator<sbyte>>;

internal partial class Module1
{
	/// <summary>
	/// Returns the pointer kept in the 4-byte slot at offset 88 of the Message; no presence bit is
	/// checked, so an empty slot comes back as a null pointer.
	/// </summary>
	internal unsafe static string_t* MessageText(Message* f)
	{
		return (string_t*)(*(int*)((nint)f + 88));
	}

	/// <summary>
	/// Reads the pointer slot at offset 80 of the Document without a presence check;
	/// DocumentSecondText reads the neighbouring slot at 92 the same way.
	/// </summary>
	internal unsafe static string_t* DocumentFirstText(Document* f)
	{
		return (string_t*)(*(int*)((nint)f + 80));
	}

	/// <summary>
	/// Tests bit 12 of the 32-bit word at offset 192: shifting right by 12 moves that bit to
	/// position 0 and the mask keeps only it. A word of 0x1000 gives true; 0x0FFF gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DocumentHasThirteenthField(Document* f)
	{
		return ((*(int*)((nint)f + 192) >> 12) & 1) != 0;
	}

	internal unsafe static string_t* DocumentSecondText(Document* f)
	{
		return (string_t*)(*(int*)((nint)f + 92));
	}

	/// <summary>
	/// Session keeps its presence bits in the int at offset 96; SessionSetHasFirstField sets bit 0
	/// and SessionSetHasSecondField sets bit 1, without writing any field value.
	/// </summary>
	internal unsafe static void SessionSetHasFirstField(Session* f)
	{
		*(int*)((nint)f + 96) |= 1;
	}

	internal unsafe static void SessionSetHasSecondField(Session* f)
	{
		*(int*)((nint)f + 96) |= 2;
	}

	/// <summary>
	/// Sets only bit 10 (1024), so whatever is already at offset 56 becomes the present value;
	/// SetSessionDeviceType sets the same bit and also writes the value.
	/// </summary>
	internal unsafe static void SessionSetHasDeviceType(Session* f)
	{
		*(int*)((nint)f + 96) |= 1024;
	}

	/// <summary>
	/// Marks bit 10 present and stores the Device_Type enum as its int value at offset 56.
	/// </summary>
	internal unsafe static void SetSessionDeviceType(Session* f, Device_Type value)
	{
		*(int*)((nint)f + 96) |= 1024;
		*(int*)((nint)f + 56) = (int)value;
	}

	/// <summary>
	/// Bit 11 (2048) pairs with the 8-byte value at offset 40 that SetSessionNumber writes; this
	/// variant sets only the bit.
	/// </summary>
	internal unsafe static void SessionSetHasNumber(Session* f)
	{
		*(int*)((nint)f + 96) |= 2048;
	}

	/// <summary>
	/// Sets bit 11 and writes the whole 64-bit value at offset 40.
	/// </summary>
	internal unsafe static void SetSessionNumber(Session* f, long value)
	{
		*(int*)((nint)f + 96) |= 2048;
		*(long*)((nint)f + 40) = value;
	}

	/// <summary>
	/// Bit 17 (131072) of the Session presence word; flag only, no value is written.
	/// </summary>
	internal unsafe static void SessionSetHasEighteenthField(Session* f)
	{
		*(int*)((nint)f + 96) |= 131072;
	}

	/// <summary>
	/// LinkedAccountData keeps its presence bits in the int at offset 36. Bit 0 is set here, while
	/// bits 1 and 2 guard the 64-bit values at offsets 16 and 24.
	/// </summary>
	internal unsafe static void LinkedAccountDataSetHasFirstField(LinkedAccountData* f)
	{
		*(int*)((nint)f + 36) |= 1;
	}

	internal unsafe static void LinkedAccountDataSetHasNumberA(LinkedAccountData* f)
	{
		*(int*)((nint)f + 36) |= 2;
	}

	/// <summary>
	/// Sets bit 1 and stores the 64-bit value at offset 16; LinkedAccountDataSetHasNumberA sets the
	/// same bit without writing.
	/// </summary>
	internal unsafe static void SetLinkedAccountDataNumberA(LinkedAccountData* f, long value)
	{
		*(int*)((nint)f + 36) |= 2;
		*(long*)((nint)f + 16) = value;
	}

	internal unsafe static void LinkedAccountDataSetHasNumberB(LinkedAccountData* f)
	{
		*(int*)((nint)f + 36) |= 4;
	}

	/// <summary>
	/// Sets bit 2 and stores the 64-bit value at offset 24, the slot that
	/// LinkedAccountDataSetHasNumberB only marks present.
	/// </summary>
	internal unsafe static void SetLinkedAccountDataNumberB(LinkedAccountData* f, long value)
	{
		*(int*)((nint)f + 36) |= 4;
		*(long*)((nint)f + 24) = value;
	}

	/// <summary>
	/// Hands the repeated field that starts at offset 492 of the Payload to cvh and returns its
	/// result typed as a LinkedAccountData pointer.
	/// </summary>
	internal unsafe static LinkedAccountData* AddPayloadLinkedAccountData(Payload* f)
	{
		return cvh((RepeatedPtrFieldBase*)((nint)f + 492));
	}

	/// <summary>
	/// BulkLoad keeps its presence bits at offset 24. Bit 0 guards the Type enum at offset 16,
	/// which SetLoadDataRequestBulkLoadType writes; LoadDataRequestBulkLoadSetHasSecondField and
	/// LoadDataRequestBulkLoadSetHasThirdField only set bits 1 and 2.
	/// </summary>
	internal unsafe static void LoadDataRequestBulkLoadSetHasType(LoadData_Request_BulkLoad* f)
	{
		*(int*)((nint)f + 24) |= 1;
	}

	/// <summary>
	/// Sets bit 0 and stores the Type enum as an int at offset 16.
	/// </summary>
	internal unsafe static void SetLoadDataRequestBulkLoadType(LoadData_Request_BulkLoad* f, LoadData_Request_BulkLoad_Type value)
	{
		*(int*)((nint)f + 24) |= 1;
		*(int*)((nint)f + 16) = (int)value;
	}

	internal unsafe static void LoadDataRequestBulkLoadSetHasSecondField(LoadData_Request_BulkLoad* f)
	{
		*(int*)((nint)f + 24) |= 2;
	}

	internal unsafe static void LoadDataRequestBulkLoadSetHasThirdField(LoadData_Request_BulkLoad* f)
	{
		*(int*)((nint)f + 24) |= 4;
	}

	/// <summary>
	/// Works on the repeated field at offset 8 through cjs and passes value with the bounds 0 and
	/// uint.MaxValue on to ayp. No presence bit is touched.
	/// </summary>
	internal unsafe static void AddLoadDataRequestValue(LoadData_Request* f, string_t* value)
	{
		ayp(cjs((RepeatedPtrFieldBase*)((nint)f + 8)), value, 0u, uint.MaxValue);
	}

	/// <summary>
	/// Adds to the repeated field at offset 56, which is separate from the one
	/// AddLoadDataRequestValue writes at offset 8, and returns cvi's result as a BulkLoad pointer.
	/// </summary>
	internal unsafe static LoadData_Request_BulkLoad* AddLoadDataRequestBulkLoad(LoadData_Request* f)
	{
		return cvi((RepeatedPtrFieldBase*)((nint)f + 56));
	}

	/// <summary>
	/// Returns the Handler enum stored as an int at offset 16; the presence word is not consulted,
	/// so an unset field yields whatever the slot holds.
	/// </summary>
	internal unsafe static Handler CallHandlerRequestHandler(CallHandler_Request* f)
	{
		return (Handler)(*(int*)((nint)f + 16));
	}

	/// <summary>
	/// Returns the pointer in the slot at offset 8 of the request, unchecked.
	/// </summary>
	internal unsafe static string_t* CallHandlerRequestText(CallHandler_Request* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	/// <summary>
	/// CallHandler_Response keeps its presence word at offset 24; bit 0 guards the bool byte at
	/// offset 16 that SetCallHandlerResponseFlag writes.
	/// </summary>
	internal unsafe static void CallHandlerResponseSetHasFlag(CallHandler_Response* f)
	{
		*(int*)((nint)f + 24) |= 1;
	}

	/// <summary>
	/// Sets bit 0 and writes the bool as a single byte at offset 16.
	/// </summary>
	internal unsafe static void SetCallHandlerResponseFlag(CallHandler_Response* f, [MarshalAs(UnmanagedType.U1)] bool value)
	{
		*(int*)((nint)f + 24) |= 1;
		*(bool*)((nint)f + 16) = value;
	}

	/// <summary>
	/// Bits 1 and 2 are flags only here; MutableCallHandlerResponseChanges also sets bit 2 when it
	/// creates the ChangesData child.
	/// </summary>
	internal unsafe static void CallHandlerResponseSetHasSecondField(CallHandler_Response* f)
	{
		*(int*)((nint)f + 24) |= 2;
	}

	internal unsafe static void CallHandlerResponseSetHasChanges(CallHandler_Response* f)
	{
		*(int*)((nint)f + 24) |= 4;
	}

	/// <summary>
	/// Sets presence bit 2 before anything else, so the bit stays set even if allocation yields
	/// null or initialization throws.
	/// </summary>
	internal unsafe static ChangesData* MutableCallHandlerResponseChanges(CallHandler_Response* f)
	{
		*(int*)((nint)f + 24) |= 4;
		// A zero slot means no child yet; a nonzero slot is returned as is, so repeated calls hand
		// back the same object.
		if (*(int*)((nint)f + 12) == 0)
		{
			// Requests a raw 136-byte block that deo then initializes in place as a ChangesData.
			ChangesData* ptr = (ChangesData*)@new(136u);
			bool flag = false;
			ChangesData* result;
			try
			{
				// If @new returned null, null is stored and returned, and the slot stays zero, so
				// a later call tries to allocate again.
				if (ptr != null)
				{
					result = deo(ptr);
				}
				else
				{
					result = null;
				}
				// flag becomes true only after deo returns, so the finally block frees the raw
				// block only when deo threw; the slot then stays zero and the exception continues
				// upward.
				flag = true;
				*(int*)((nint)f + 12) = (int)result;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
		}
		return (ChangesData*)(*(int*)((nint)f + 12));
	}

	/// <summary>
	/// UrlPrefixes keeps its presence word at offset 24; UrlPrefixesSetHasFirstField,
	/// UrlPrefixesSetHasSecondField and UrlPrefixesSetHasThirdField set bits 0, 1 and 2 without
	/// writing any value.
	/// </summary>
	internal unsafe static void UrlPrefixesSetHasFirstField(UrlPrefixes* f)
	{
		*(int*)((nint)f + 24) |= 1;
	}

	internal unsafe static void UrlPrefixesSetHasSecondField(UrlPrefixes* f)
	{
		*(int*)((nint)f + 24) |= 2;
	}

	internal unsafe static void UrlPrefixesSetHasThirdField(UrlPrefixes* f)
	{
		*(int*)((nint)f + 24) |= 4;
	}

	/// <summary>
	/// InitOptions_Environment keeps its presence word at offset 40; bit 0 guards the Type enum at
	/// offset 8.
	/// </summary>
	internal unsafe static void InitOptionsEnvironmentSetHasType(InitOptions_Environment* f)
	{
		*(int*)((nint)f + 40) |= 1;
	}

	/// <summary>
	/// Sets bit 0 and stores the Type enum as an int at offset 8.
	/// </summary>
	internal unsafe static void SetInitOptionsEnvironmentType(InitOptions_Environment* f, InitOptions_Environment_Type value)
	{
		*(int*)((nint)f + 40) |= 1;
		*(int*)((nint)f + 8) = (int)value;
	}

	internal unsafe static void InitOptionsEnvironmentSetHasDeviceType(InitOptions_Environment* f)
	{
		*(int*)((nint)f + 40) |= 2;
	}

	/// <summary>
	/// Sets bit 1 and stores the Device_Type at offset 12, the field
	/// InitOptionsEnvironmentSetHasDeviceType only marks present.
	/// </summary>
	internal unsafe static void SetInitOptionsEnvironmentDeviceType(InitOptions_Environment* f, Device_Type value)
	{
		*(int*)((nint)f + 40) |= 2;
		*(int*)((nint)f + 12) = (int)value;
	}

	/// <summary>
	/// Bit 2 of the Environment presence word, flag only.
	/// </summary>
	internal unsafe static void InitOptionsEnvironmentSetHasThirdField(InitOptions_Environment* f)
	{
		*(int*)((nint)f + 40) |= 4;
	}

	/// <summary>
	/// InitOptions keeps its presence word at offset 100; InitOptionsSetHasFirstField,
	/// InitOptionsSetHasFourthField and InitOptionsSetHasFifthField set bits 0, 3 and 4 without
	/// values.
	/// </summary>
	internal unsafe static void InitOptionsSetHasFirstField(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 1;
	}

	internal unsafe static void InitOptionsSetHasFourthField(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 8;
	}

	internal unsafe static void InitOptionsSetHasFifthField(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 16;
	}

	internal unsafe static void InitOptionsSetHasFlag(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 64;
	}

	/// <summary>
	/// Sets bit 6 (64) and writes the bool byte at offset 49, which sits inside a word rather than
	/// on its own aligned slot.
	/// </summary>
	internal unsafe static void SetInitOptionsFlag(InitOptions* f, [MarshalAs(UnmanagedType.U1)] bool value)
	{
		*(int*)((nint)f + 100) |= 64;
		*(bool*)((nint)f + 49) = value;
	}

	internal unsafe static void InitOptionsSetHasLoadDataResponse(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 128;
	}

	/// <summary>
	/// Same lazy pattern as MutableCallHandlerResponseChanges: bit 7 (128), pointer slot at offset
	/// 28, a 108-byte LoadData_Response initialized by dgr.
	/// </summary>
	internal unsafe static LoadData_Response* MutableInitOptionsLoadDataResponse(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 128;
		if (*(int*)((nint)f + 28) == 0)
		{
			LoadData_Response* ptr = (LoadData_Response*)@new(108u);
			bool flag = false;
			LoadData_Response* result;
			try
			{
				if (ptr != null)
				{
					result = dgr(ptr);
				}
				else
				{
					result = null;
				}
				flag = true;
				*(int*)((nint)f + 28) = (int)result;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
		}
		return (LoadData_Response*)(*(int*)((nint)f + 28));
	}

	internal unsafe static void InitOptionsSetHasLoadDataRequest(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 256;
	}

	/// <summary>
	/// Bit 8 (256), slot 32, a 152-byte LoadData_Request initialized by dgz; repeated calls return
	/// the same child.
	/// </summary>
	internal unsafe static LoadData_Request* MutableInitOptionsLoadDataRequest(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 256;
		if (*(int*)((nint)f + 32) == 0)
		{
			LoadData_Request* ptr = (LoadData_Request*)@new(152u);
			bool flag = false;
			LoadData_Request* result;
			try
			{
				if (ptr != null)
				{
					result = dgz(ptr);
				}
				else
				{
					result = null;
				}
				flag = true;
				*(int*)((nint)f + 32) = (int)result;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
		}
		return (LoadData_Request*)(*(int*)((nint)f + 32));
	}

	internal unsafe static void InitOptionsSetHasEnvironment(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 512;
	}

	/// <summary>
	/// Bit 9 (512), slot 36, a 44-byte Environment from dgh, whose fields
	/// InitOptionsEnvironmentSetHasType to InitOptionsEnvironmentSetHasThirdField then set.
	/// </summary>
	internal unsafe static InitOptions_Environment* MutableInitOptionsEnvironment(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 512;
		if (*(int*)((nint)f + 36) == 0)
		{
			InitOptions_Environment* ptr = (InitOptions_Environment*)@new(44u);
			bool flag = false;
			InitOptions_Environment* result;
			try
			{
				if (ptr != null)
				{
					result = dgh(ptr);
				}
				else
				{
					result = null;
				}
				flag = true;
				*(int*)((nint)f + 36) = (int)result;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
		}
		return (InitOptions_Environment*)(*(int*)((nint)f + 36));
	}

	internal unsafe static void InitOptionsSetHasRolloutState(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 1024;
	}

	/// <summary>
	/// Bit 10 (1024), slot 40, a 144-byte RolloutState from dfq.
	/// </summary>
	internal unsafe static RolloutState* MutableInitOptionsRolloutState(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 1024;
		if (*(int*)((nint)f + 40) == 0)
		{
			RolloutState* ptr = (RolloutState*)@new(144u);
			bool flag = false;
			RolloutState* result;
			try
			{
				if (ptr != null)
				{
					result = dfq(ptr);
				}
				else
				{
					result = null;
				}
				flag = true;
				*(int*)((nint)f + 40) = (int)result;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
		}
		return (RolloutState*)(*(int*)((nint)f + 40));
	}

	/// <summary>
	/// InitOptionsSetHasTwelfthField and InitOptionsSetHasUrlPrefixes mark bits 11 and 12 only;
	/// MutableInitOptionsUrlPrefixes below also sets bit 12 when it builds the child.
	/// </summary>
	internal unsafe static void InitOptionsSetHasTwelfthField(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 2048;
	}

	internal unsafe static void InitOptionsSetHasUrlPrefixes(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 4096;
	}

	/// <summary>
	/// Bit 12 (4096), slot 56, a 28-byte UrlPrefixes from dgj.
	/// </summary>
	internal unsafe static UrlPrefixes* MutableInitOptionsUrlPrefixes(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 4096;
		if (*(int*)((nint)f + 56) == 0)
		{
			UrlPrefixes* ptr = (UrlPrefixes*)@new(28u);
			bool flag = false;
			UrlPrefixes* result;
			try
			{
				if (ptr != null)
				{
					result = dgj(ptr);
				}
				else
				{
					result = null;
				}
				flag = true;
				*(int*)((nint)f + 56) = (int)result;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
		}
		return (UrlPrefixes*)(*(int*)((nint)f + 56));
	}

	internal unsafe static void InitOptionsSetHasHost(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 8192;
	}

	/// <summary>
	/// Bit 13 (8192), slot 60, an 84-byte Host from dgy.
	/// </summary>
	internal unsafe static Host* MutableInitOptionsHost(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 8192;
		if (*(int*)((nint)f + 60) == 0)
		{
			Host* ptr = (Host*)@new(84u);
			bool flag = false;
			Host* result;
			try
			{
				if (ptr != null)
				{
					result = dgy(ptr);
				}
				else
				{
					result = null;
				}
				flag = true;
				*(int*)((nint)f + 60) = (int)result;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
		}
		return (Host*)(*(int*)((nint)f + 60));
	}

	/// <summary>
	/// Host keeps its presence word at offset 80; HostSetHasSecondField sets bit 1 and
	/// HostSetHasSeventeenthField sets bit 16 (65536).
	/// </summary>
	internal unsafe static void HostSetHasSecondField(Host* f)
	{
		*(int*)((nint)f + 80) |= 2;
	}

	internal unsafe static void HostSetHasSeventeenthField(Host* f)
	{
		*(int*)((nint)f + 80) |= 65536;
	}

	/// <summary>
	/// Reads the byte at offset 4 as a bool, so any nonzero byte counts as true;
	/// FromJsLocalHistoryStateChangeSecondFlag does the same with the byte at offset 5.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FromJsLocalHistoryStateChangeFirstFlag(FromJs_LocalHistoryStateChange* f)
	{
		return *(byte*)((nint)f + 4) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FromJsLocalHistoryStateChangeSecondFlag(FromJs_LocalHistoryStateChange* f)
	{
		return *(byte*)((nint)f + 5) != 0;
	}

	/// <summary>
	/// These FromJs sub-message readers return a stored pointer at a fixed offset with no presence
	/// check; an empty slot yields null.
	/// </summary>
	internal unsafe static string_t* FromJsOpenLinkText(FromJs_OpenLink* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* FromJsSendTransientSectionsText(FromJs_SendTransientSections* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	internal unsafe static string_t* FromJsSetActiveDocumentEditorText(FromJs_SetActiveDocumentEditor* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* FromJsSetForegroundObjectFirstText(FromJs_SetForegroundObject* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* FromJsSetForegroundObjectSecondText(FromJs_SetForegroundObject* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	/// <summary>
	/// When the Session slot at offset 4 is zero, the slot at offset 4 of avs is returned instead,
	/// so callers get avs's pointer rather than this message's null.
	/// </summary>
	internal unsafe static Session* FromJsSendPresenceSession(FromJs_SendPresence* f)
	{
		uint num = (uint)(*(int*)((nint)f + 4));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avs + 4));
		}
		return (Session*)num2;
	}

	internal unsafe static string_t* FromJsExportToFileFirstText(FromJs_ExportToFile* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* FromJsExportToFileSecondText(FromJs_ExportToFile* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	/// <summary>
	/// Reads the ExportFileType enum at offset 16; FromJsExportToFileThirdText, declared after it,
	/// reads the pointer at offset 12.
	/// </summary>
	internal unsafe static ExportFileType FromJsExportToFileType(FromJs_ExportToFile* f)
	{
		return (ExportFileType)(*(int*)((nint)f + 16));
	}

	internal unsafe static string_t* FromJsExportToFileThirdText(FromJs_ExportToFile* f)
	{
		return (string_t*)(*(int*)((nint)f + 12));
	}

	/// <summary>
	/// Tests only bit 0 of the word at offset 12, so a word of 3 reads as true and 2 reads as
	/// false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FromJsImportFileHasFirstField(FromJs_ImportFile* f)
	{
		return (*(int*)((nint)f + 12) & 1) != 0;
	}

	internal unsafe static string_t* FromJsImportFileText(FromJs_ImportFile* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* FromJsOpenObjectInNewWindowFirstText(FromJs_OpenObjectInNewWindow* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* FromJsOpenObjectInNewWindowSecondText(FromJs_OpenObjectInNewWindow* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	internal unsafe static string_t* FromJsPrintDocumentFirstText(FromJs_PrintDocument* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* FromJsPrintDocumentSecondText(FromJs_PrintDocument* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	internal unsafe static string_t* FromJsDownloadFileFirstText(FromJs_DownloadFile* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	/// <summary>
	/// Tests bit 1 of the word at offset 20: 0x2 and 0x3 give true, while 0x1 gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FromJsDownloadFileHasSecondField(FromJs_DownloadFile* f)
	{
		return ((*(int*)((nint)f + 20) >> 1) & 1) != 0;
	}

	internal unsafe static string_t* FromJsDownloadFileSecondText(FromJs_DownloadFile* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	/// <summary>
	/// Falls back to the slot at offset 12 of avr when this message's File slot is zero.
	/// </summary>
	internal unsafe static Message_File* FromJsDownloadFileMessageFile(FromJs_DownloadFile* f)
	{
		uint num = (uint)(*(int*)((nint)f + 12));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avr + 12));
		}
		return (Message_File*)num2;
	}

	internal unsafe static string_t* FromJsSwitchAccountText(FromJs_SwitchAccount* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	/// <summary>
	/// Reads the byte at offset 4 as a bool; any nonzero byte is true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FromJsAlwaysShowSidebarChangeFlag(FromJs_AlwaysShowSidebarChange* f)
	{
		return *(byte*)((nint)f + 4) != 0;
	}

	/// <summary>
	/// Returns the op enum at offset 4, and FromJsNumber returns the raw int at offset 8; neither
	/// checks presence.
	/// </summary>
	internal unsafe static FromJs_Op FromJsOp(FromJs* f)
	{
		return (FromJs_Op)(*(int*)((nint)f + 4));
	}

	internal unsafe static int FromJsNumber(FromJs* f)
	{
		return *(int*)((nint)f + 8);
	}

	/// <summary>
	/// From here to FromJsAlwaysShowSidebarChange every FromJs reader follows one rule: read its
	/// slot and, when zero, return the slot at the same offset of avq. For example,
	/// FromJsLocalHistoryStateChange uses offset 12, FromJsOpenLink 80 and
	/// FromJsAlwaysShowSidebarChange 232.
	/// </summary>
	internal unsafe static FromJs_LocalHistoryStateChange* FromJsLocalHistoryStateChange(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 12));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 12));
		}
		return (FromJs_LocalHistoryStateChange*)num2;
	}

	internal unsafe static FromJs_OpenLink* FromJsOpenLink(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 80));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 80));
		}
		return (FromJs_OpenLink*)num2;
	}

	internal unsafe static FromJs_SendTransientSections* FromJsSendTransientSections(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 128));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 128));
		}
		return (FromJs_SendTransientSections*)num2;
	}

	/// <summary>
	/// Offset 136 holds a LoadData_Request, the same type MutableInitOptionsLoadDataRequest builds
	/// inside InitOptions.
	/// </summary>
	internal unsafe static LoadData_Request* FromJsLoadDataRequest(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 136));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 136));
		}
		return (LoadData_Request*)num2;
	}

	/// <summary>
	/// Offset 140 holds the CallHandler_Request whose handler and pointer CallHandlerRequestHandler
	/// and CallHandlerRequestText read.
	/// </summary>
	internal unsafe static CallHandler_Request* FromJsCallHandlerRequest(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 140));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 140));
		}
		return (CallHandler_Request*)num2;
	}

	internal unsafe static FromJs_SetActiveDocumentEditor* FromJsSetActiveDocumentEditor(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 144));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 144));
		}
		return (FromJs_SetActiveDocumentEditor*)num2;
	}

	internal unsafe static FromJs_SetForegroundObject* FromJsSetForegroundObject(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 148));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 148));
		}
		return (FromJs_SetForegroundObject*)num2;
	}

	/// <summary>
	/// Offset 152 holds the presence message whose Session FromJsSendPresenceSession unwraps with
	/// its own avs fallback, so two fallbacks can apply in turn.
	/// </summary>
	internal unsafe static FromJs_SendPresence* FromJsSendPresence(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 152));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 152));
		}
		return (FromJs_SendPresence*)num2;
	}

	internal unsafe static FromJs_ExportToFile* FromJsExportToFile(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 176));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 176));
		}
		return (FromJs_ExportToFile*)num2;
	}

	internal unsafe static FromJs_ImportFile* FromJsImportFile(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 180));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 180));
		}
		return (FromJs_ImportFile*)num2;
	}

	internal unsafe static FromJs_OpenObjectInNewWindow* FromJsOpenObjectInNewWindow(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 184));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 184));
		}
		return (FromJs_OpenObjectInNewWindow*)num2;
	}

	internal unsafe static FromJs_PrintDocument* FromJsPrintDocument(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 188));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 188));
		}
		return (FromJs_PrintDocument*)num2;
	}

	/// <summary>
	/// Offset 192 holds the DownloadFile message that FromJsDownloadFileFirstText through
	/// FromJsDownloadFileMessageFile read.
	/// </summary>
	internal unsafe static FromJs_DownloadFile* FromJsDownloadFile(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 192));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 192));
		}
		return (FromJs_DownloadFile*)num2;
	}

	internal unsafe static FromJs_SwitchAccount* FromJsSwitchAccount(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 200));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 200));
		}
		return (FromJs_SwitchAccount*)num2;
	}

	internal unsafe static FromJs_AlwaysShowSidebarChange* FromJsAlwaysShowSidebarChange(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 232));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num2 = (uint)(*(int*)((nint)avq + 232));
		}
		return (FromJs_AlwaysShowSidebarChange*)num2;
	}

	/// <summary>
	/// The ExportToFile response keeps its presence word at offset 12;
	/// SetFromJsResponseExportToFileFlag sets bit 0 and writes the bool byte at offset 4.
	/// </summary>
	internal unsafe static void FromJsResponseExportToFileSetHasFlag(FromJsResponse_ExportToFile* f)
	{
		*(int*)((nint)f + 12) |= 1;
	}

	internal unsafe static void SetFromJsResponseExportToFileFlag(FromJsResponse_ExportToFile* f, [MarshalAs(UnmanagedType.U1)] bool value)
	{
		*(int*)((nint)f + 12) |= 1;
		*(bool*)((nint)f + 4) = value;
	}

	/// <summary>
	/// The ImportFile response keeps its presence word at offset 16;
	/// FromJsResponseImportFileSetHasFirstField and FromJsResponseImportFileSetHasSecondField set
	/// bits 0 and 1 without values.
	/// </summary>
	internal unsafe static void FromJsResponseImportFileSetHasFirstField(FromJsResponse_ImportFile* f)
	{
		*(int*)((nint)f + 16) |= 1;
	}

	internal unsafe static void FromJsResponseImportFileSetHasSecondField(FromJsResponse_ImportFile* f)
	{
		*(int*)((nint)f + 16) |= 2;
	}

	/// <summary>
	/// The PrintDocument response has the same layout as the export response: presence at 12, bool
	/// at byte 4.
	/// </summary>
	internal unsafe static void FromJsResponsePrintDocumentSetHasFlag(FromJsResponse_PrintDocument* f)
	{
		*(int*)((nint)f + 12) |= 1;
	}

	internal unsafe static void SetFromJsResponsePrintDocumentFlag(FromJsResponse_PrintDocument* f, [MarshalAs(UnmanagedType.U1)] bool value)
	{
		*(int*)((nint)f + 12) |= 1;
		*(bool*)((nint)f + 4) = value;
	}

	/// <summary>
	/// FromJsResponse keeps its presence word at offset 40, where bit 0 guards the child pointer at
	/// offset 4.
	/// </summary>
	internal unsafe static void FromJsResponseSetHasLoadDataResponse(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 1;
	}

	/// <summary>
	/// ANDing with -2 clears only bit 0 and keeps the rest; for example, 0b1011 becomes 0b1010.
	/// </summary>
	internal unsafe static void FromJsResponseClearHasLoadDataResponse(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) &= -2;
	}

	/// <summary>
	/// Clears bit 0, takes the pointer at offset 4 and zeroes that slot, so the caller now owns the
	/// child and the message no longer refers to it. A second call returns null.
	/// </summary>
	internal unsafe static LoadData_Response* ReleaseFromJsResponseLoadDataResponse(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) &= -2;
		int result = *(int*)((nint)f + 4);
		*(int*)((nint)f + 4) = 0;
		return (LoadData_Response*)result;
	}

	internal unsafe static void FromJsResponseSetHasCallHandlerResponse(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 2;
	}

	/// <summary>
	/// Lazy pattern on bit 1: slot 8, a 28-byte CallHandler_Response from dgc, whose fields
	/// CallHandlerResponseSetHasFlag to MutableCallHandlerResponseChanges fill.
	/// </summary>
	internal unsafe static CallHandler_Response* MutableFromJsResponseCallHandlerResponse(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 2;
		if (*(int*)((nint)f + 8) == 0)
		{
			CallHandler_Response* ptr = (CallHandler_Response*)@new(28u);
			bool flag = false;
			CallHandler_Response* result;
			try
			{
				if (ptr != null)
				{
					result = dgc(ptr);
				}
				else
				{
					result = null;
				}
				flag = true;
				*(int*)((nint)f + 8) = (int)result;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
		}
		return (CallHandler_Response*)(*(int*)((nint)f + 8));
	}

	internal unsafe static void FromJsResponseSetHasExportToFile(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 8;
	}

	/// <summary>
	/// Bit 3 (8), slot 16, a 16-byte export response from dfw.
	/// </summary>
	internal unsafe static FromJsResponse_ExportToFile* MutableFromJsResponseExportToFile(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 8;
		if (*(int*)((nint)f + 16) == 0)
		{
			FromJsResponse_ExportToFile* ptr = (FromJsResponse_ExportToFile*)@new(16u);
			bool flag = false;
			FromJsResponse_ExportToFile* result;
			try
			{
				if (ptr != null)
				{
					result = dfw(ptr);
				}
				else
				{
					result = null;
				}
				flag = true;
				*(int*)((nint)f + 16) = (int)result;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
		}
		return (FromJsResponse_ExportToFile*)(*(int*)((nint)f + 16));
	}

	internal unsafe static void FromJsResponseSetHasImportFile(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 16;
	}

	/// <summary>
	/// Bit 4 (16), slot 20, a 20-byte import response from dfr.
	/// </summary>
	internal unsafe static FromJsResponse_ImportFile* MutableFromJsResponseImportFile(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 16;
		if (*(int*)((nint)f + 20) == 0)
		{
			FromJsResponse_ImportFile* ptr = (FromJsResponse_ImportFile*)@new(20u);
			bool flag = false;
			FromJsResponse_ImportFile* result;
			try
			{
				if (ptr != null)
				{
					result = dfr(ptr);
				}
				else
				{
					result = null;
				}
				flag = true;
				*(int*)((nint)f + 20) = (int)result;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
		}
		return (FromJsResponse_ImportFile*)(*(int*)((nint)f + 20));
	}

	internal unsafe static void FromJsResponseSetHasPrintDocument(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 32;
	}

	/// <summary>
	/// Bit 5 (32), slot 24, a 16-byte print response from dfx.
	/// </summary>
	internal unsafe static FromJsResponse_PrintDocument* MutableFromJsResponsePrintDocument(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 32;
		if (*(int*)((nint)f + 24) == 0)
		{
			FromJsResponse_PrintDocument* ptr = (FromJsResponse_PrintDocument*)@new(16u);
			bool flag = false;
			FromJsResponse_PrintDocument* result;
			try
			{
				if (ptr != null)
				{
					result = dfx(ptr);
				}
				else
				{
					result = null;
				}
				flag = true;
				*(int*)((nint)f + 24) = (int)result;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
		}
		return (FromJsResponse_PrintDocument*)(*(int*)((nint)f + 24));
	}

	internal unsafe static void UpdateFromHandlerSetHasChanges(ToJs_UpdateFromHandler* f)
	{
		*(int*)((nint)f + 12) |= 1;
	}

	/// <summary>
	/// Same ChangesData creation as MutableCallHandlerResponseChanges, 136 bytes via deo, but
	/// stored at offset 4 under bit 0 of the word at offset 12.
	/// </summary>
	internal unsafe static ChangesData* MutableUpdateFromHandlerChanges(ToJs_UpdateFromHandler* f)
	{
		*(int*)((nint)f + 12) |= 1;
		if (*(int*)((nint)f + 4) == 0)
		{
			ChangesData* ptr = (ChangesData*)@new(136u);
			bool flag = false;
			ChangesData* result;
			try
			{
				if (ptr != null)
				{
					result = deo(ptr);
				}
				else
				{
					result = null;
				}
				flag = true;
				*(int*)((nint)f + 4) = (int)result;
			}
			finally
			{
				if (!flag)
				{
					delete(ptr);
				}
			}
		}
		return (ChangesData*)(*(int*)((nint)f + 4));
	}

	/// <summary>
	/// InvokeKeyboardShortcut keeps its presence word at offset 16; bit 0 is a flag only, and bit 1
	/// guards the value at offset 8.
	/// </summary>
	internal unsafe static void InvokeKeyboardShortcutSetHasFirstField(ToJs_InvokeKeyboardShortcut* f)
	{
		*(int*)((nint)f + 16) |= 1;
	}

	internal unsafe static void InvokeKeyboardShortcutSetHasNumber(ToJs_InvokeKeyboardShortcut* f)
	{
		*(int*)((nint)f + 16) |= 2;
	}

	/// <summary>
	/// Stores the uint through an int cast, keeping all 32 bits; for example, 0xFFFFFFFF lands in
	/// the slot as -1.
	/// </summary>
	internal unsafe static void SetInvokeKeyboardShortcutNumber(ToJs_InvokeKeyboardShortcut* f, uint value)
	{
		*(int*)((nint)f + 16) |= 2;
		*(int*)((nint)f + 8) = (int)value;
	}

	/// <summary>
	/// Sets bit 0 of the presence word at offset 12 without writing any value.
	/// </summary>
	internal unsafe static void UpdateLinkedAccountDataSetHasFirstField(ToJs_UpdateLinkedAccountData* f)
	{
		*(int*)((nint)f + 12) |= 1;
	}
}
