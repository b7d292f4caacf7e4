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
	internal unsafe static string_t* cna(Message* f)
	{
		return (string_t*)(*(int*)((nint)f + 88));
	}

	/// <summary>
	/// Reads the pointer slot at offset 80 of the Document without a presence check; cnd reads the
	/// neighbouring slot at 92 the same way.
	/// </summary>
	internal unsafe static string_t* cnb(Document* f)
	{
		return (string_t*)(*(int*)((nint)f + 80));
	}

	/// <summary>
	/// Tests bit 12 of the 32-bit word at offset 192: shifting right by 12 moves that bit to
	/// position 0 and the mask keeps only it. A word of 0x1000 gives true; 0x0FFF gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool cnc(Document* f)
	{
		return ((byte)(*(int*)((nint)f + 192) >> 12) & 1) != 0;
	}

	internal unsafe static string_t* cnd(Document* f)
	{
		return (string_t*)(*(int*)((nint)f + 92));
	}

	/// <summary>
	/// Session keeps its presence bits in the int at offset 96; cne sets bit 0 and cng sets bit 1,
	/// without writing any field value.
	/// </summary>
	internal unsafe static void cne(Session* f)
	{
		*(int*)((nint)f + 96) |= 1;
	}

	internal unsafe static void cng(Session* f)
	{
		*(int*)((nint)f + 96) |= 2;
	}

	/// <summary>
	/// Sets only bit 10 (1024), so whatever is already at offset 56 becomes the present value; cnj
	/// sets the same bit and also writes the value.
	/// </summary>
	internal unsafe static void cni(Session* f)
	{
		*(int*)((nint)f + 96) |= 1024;
	}

	/// <summary>
	/// Marks bit 10 present and stores the Device_Type enum as its int value at offset 56.
	/// </summary>
	internal unsafe static void cnj(Session* f, Device_Type value)
	{
		*(int*)((nint)f + 96) |= 1024;
		*(int*)((nint)f + 56) = (int)value;
	}

	/// <summary>
	/// Bit 11 (2048) pairs with the 8-byte value at offset 40 that cnl writes; this variant sets
	/// only the bit.
	/// </summary>
	internal unsafe static void cnk(Session* f)
	{
		*(int*)((nint)f + 96) |= 2048;
	}

	/// <summary>
	/// Sets bit 11 and writes the whole 64-bit value at offset 40.
	/// </summary>
	internal unsafe static void cnl(Session* f, long value)
	{
		*(int*)((nint)f + 96) |= 2048;
		*(long*)((nint)f + 40) = value;
	}

	/// <summary>
	/// Bit 17 (131072) of the Session presence word; flag only, no value is written.
	/// </summary>
	internal unsafe static void cnm(Session* f)
	{
		*(int*)((nint)f + 96) |= 131072;
	}

	/// <summary>
	/// LinkedAccountData keeps its presence bits in the int at offset 36. Bit 0 is set here, while
	/// bits 1 and 2 guard the 64-bit values at offsets 16 and 24.
	/// </summary>
	internal unsafe static void cno(LinkedAccountData* f)
	{
		*(int*)((nint)f + 36) |= 1;
	}

	internal unsafe static void cnq(LinkedAccountData* f)
	{
		*(int*)((nint)f + 36) |= 2;
	}

	/// <summary>
	/// Sets bit 1 and stores the 64-bit value at offset 16; cnq sets the same bit without writing.
	/// </summary>
	internal unsafe static void cnr(LinkedAccountData* f, long value)
	{
		*(int*)((nint)f + 36) |= 2;
		*(long*)((nint)f + 16) = value;
	}

	internal unsafe static void cns(LinkedAccountData* f)
	{
		*(int*)((nint)f + 36) |= 4;
	}

	/// <summary>
	/// Sets bit 2 and stores the 64-bit value at offset 24, the slot that cns only marks present.
	/// </summary>
	internal unsafe static void cnt(LinkedAccountData* f, long value)
	{
		*(int*)((nint)f + 36) |= 4;
		*(long*)((nint)f + 24) = value;
	}

	/// <summary>
	/// Hands the repeated field that starts at offset 492 of the Payload to cvh and returns its
	/// result typed as a LinkedAccountData pointer.
	/// </summary>
	internal unsafe static LinkedAccountData* cnu(Payload* f)
	{
		return cvh((RepeatedPtrFieldBase*)((nint)f + 492));
	}

	/// <summary>
	/// BulkLoad keeps its presence bits at offset 24. Bit 0 guards the Type enum at offset 16,
	/// which cnw writes; cnx and cnz only set bits 1 and 2.
	/// </summary>
	internal unsafe static void cnv(LoadData_Request_BulkLoad* f)
	{
		*(int*)((nint)f + 24) |= 1;
	}

	/// <summary>
	/// Sets bit 0 and stores the Type enum as an int at offset 16.
	/// </summary>
	internal unsafe static void cnw(LoadData_Request_BulkLoad* f, LoadData_Request_BulkLoad_Type value)
	{
		*(int*)((nint)f + 24) |= 1;
		*(int*)((nint)f + 16) = (int)value;
	}

	internal unsafe static void cnx(LoadData_Request_BulkLoad* f)
	{
		*(int*)((nint)f + 24) |= 2;
	}

	internal unsafe static void cnz(LoadData_Request_BulkLoad* f)
	{
		*(int*)((nint)f + 24) |= 4;
	}

	/// <summary>
	/// Works on the repeated field at offset 8 through cjs and passes value with the bounds 0 and
	/// uint.MaxValue on to ayp. No presence bit is touched.
	/// </summary>
	internal unsafe static void cob(LoadData_Request* f, string_t* value)
	{
		ayp(cjs((RepeatedPtrFieldBase*)((nint)f + 8)), value, 0u, uint.MaxValue);
	}

	/// <summary>
	/// Reads from the repeated field at offset 56, which is separate from the one cob writes at
	/// offset 8, and returns cvi's result as a BulkLoad pointer.
	/// </summary>
	internal unsafe static LoadData_Request_BulkLoad* coc(LoadData_Request* f)
	{
		return cvi((RepeatedPtrFieldBase*)((nint)f + 56));
	}

	/// <summary>
	/// Returns the Handler enum stored as an int at offset 16; the presence word is not consulted,
	/// so an unset field yields whatever the slot holds.
	/// </summary>
	internal unsafe static Handler cod(CallHandler_Request* f)
	{
		return (Handler)(*(int*)((nint)f + 16));
	}

	/// <summary>
	/// Returns the pointer in the slot at offset 8 of the request, unchecked.
	/// </summary>
	internal unsafe static string_t* coe(CallHandler_Request* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	/// <summary>
	/// CallHandler_Response keeps its presence word at offset 24; bit 0 guards the bool byte at
	/// offset 16 that cog writes.
	/// </summary>
	internal unsafe static void cof(CallHandler_Response* f)
	{
		*(int*)((nint)f + 24) |= 1;
	}

	/// <summary>
	/// Sets bit 0 and writes the bool as a single byte at offset 16.
	/// </summary>
	internal unsafe static void cog(CallHandler_Response* f, [MarshalAs(UnmanagedType.U1)] bool value)
	{
		*(int*)((nint)f + 24) |= 1;
		*(bool*)((nint)f + 16) = value;
	}

	/// <summary>
	/// Bits 1 and 2 are flags only here; cok also sets bit 2 when it creates the ChangesData child.
	/// </summary>
	internal unsafe static void coh(CallHandler_Response* f)
	{
		*(int*)((nint)f + 24) |= 2;
	}

	internal unsafe static void coj(CallHandler_Response* f)
	{
		*(int*)((nint)f + 24) |= 4;
	}

	/// <summary>
	/// Sets presence bit 2 before anything else, so the bit stays set even if allocation yields
	/// null or initialization throws.
	/// </summary>
	internal unsafe static ChangesData* cok(CallHandler_Response* f)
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
					delete((void*)ptr);
				}
			}
		}
		return (ChangesData*)(*(int*)((nint)f + 12));
	}

	/// <summary>
	/// UrlPrefixes keeps its presence word at offset 24; col, con and cop set bits 0, 1 and 2
	/// without writing any value.
	/// </summary>
	internal unsafe static void col(UrlPrefixes* f)
	{
		*(int*)((nint)f + 24) |= 1;
	}

	internal unsafe static void con(UrlPrefixes* f)
	{
		*(int*)((nint)f + 24) |= 2;
	}

	internal unsafe static void cop(UrlPrefixes* f)
	{
		*(int*)((nint)f + 24) |= 4;
	}

	/// <summary>
	/// InitOptions_Environment keeps its presence word at offset 40; bit 0 guards the Type enum at
	/// offset 8.
	/// </summary>
	internal unsafe static void cor(InitOptions_Environment* f)
	{
		*(int*)((nint)f + 40) |= 1;
	}

	/// <summary>
	/// Sets bit 0 and stores the Type enum as an int at offset 8.
	/// </summary>
	internal unsafe static void cos(InitOptions_Environment* f, InitOptions_Environment_Type value)
	{
		*(int*)((nint)f + 40) |= 1;
		*(int*)((nint)f + 8) = (int)value;
	}

	internal unsafe static void cot(InitOptions_Environment* f)
	{
		*(int*)((nint)f + 40) |= 2;
	}

	/// <summary>
	/// Sets bit 1 and stores the Device_Type at offset 12, the field cot only marks present.
	/// </summary>
	internal unsafe static void cou(InitOptions_Environment* f, Device_Type value)
	{
		*(int*)((nint)f + 40) |= 2;
		*(int*)((nint)f + 12) = (int)value;
	}

	/// <summary>
	/// Bit 2 of the Environment presence word, flag only.
	/// </summary>
	internal unsafe static void cov(InitOptions_Environment* f)
	{
		*(int*)((nint)f + 40) |= 4;
	}

	/// <summary>
	/// InitOptions keeps its presence word at offset 100; cox, coz and cpb set bits 0, 3 and 4
	/// without values.
	/// </summary>
	internal unsafe static void cox(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 1;
	}

	internal unsafe static void coz(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 8;
	}

	internal unsafe static void cpb(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 16;
	}

	internal unsafe static void cpd(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 64;
	}

	/// <summary>
	/// Sets bit 6 (64) and writes the bool byte at offset 49, which sits inside a word rather than
	/// on its own aligned slot.
	/// </summary>
	internal unsafe static void cpe(InitOptions* f, [MarshalAs(UnmanagedType.U1)] bool value)
	{
		*(int*)((nint)f + 100) |= 64;
		*(bool*)((nint)f + 49) = value;
	}

	internal unsafe static void cpf(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 128;
	}

	/// <summary>
	/// Same lazy pattern as cok: bit 7 (128), pointer slot at offset 28, a 108-byte
	/// LoadData_Response initialized by dgr.
	/// </summary>
	internal unsafe static LoadData_Response* cpg(InitOptions* f)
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
					delete((void*)ptr);
				}
			}
		}
		return (LoadData_Response*)(*(int*)((nint)f + 28));
	}

	internal unsafe static void cph(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 256;
	}

	/// <summary>
	/// Bit 8 (256), slot 32, a 152-byte LoadData_Request initialized by dgz; repeated calls return
	/// the same child.
	/// </summary>
	internal unsafe static LoadData_Request* cpi(InitOptions* f)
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
					delete((void*)ptr);
				}
			}
		}
		return (LoadData_Request*)(*(int*)((nint)f + 32));
	}

	internal unsafe static void cpj(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 512;
	}

	/// <summary>
	/// Bit 9 (512), slot 36, a 44-byte Environment from dgh, whose fields cor to cov then set.
	/// </summary>
	internal unsafe static InitOptions_Environment* cpk(InitOptions* f)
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
					delete((void*)ptr);
				}
			}
		}
		return (InitOptions_Environment*)(*(int*)((nint)f + 36));
	}

	internal unsafe static void cpl(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 1024;
	}

	/// <summary>
	/// Bit 10 (1024), slot 40, a 144-byte RolloutState from dfq.
	/// </summary>
	internal unsafe static RolloutState* cpm(InitOptions* f)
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
					delete((void*)ptr);
				}
			}
		}
		return (RolloutState*)(*(int*)((nint)f + 40));
	}

	/// <summary>
	/// cpn and cpp mark bits 11 and 12 only; cpq below also sets bit 12 when it builds the child.
	/// </summary>
	internal unsafe static void cpn(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 2048;
	}

	internal unsafe static void cpp(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 4096;
	}

	/// <summary>
	/// Bit 12 (4096), slot 56, a 28-byte UrlPrefixes from dgj.
	/// </summary>
	internal unsafe static UrlPrefixes* cpq(InitOptions* f)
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
					delete((void*)ptr);
				}
			}
		}
		return (UrlPrefixes*)(*(int*)((nint)f + 56));
	}

	internal unsafe static void cpr(InitOptions* f)
	{
		*(int*)((nint)f + 100) |= 8192;
	}

	/// <summary>
	/// Bit 13 (8192), slot 60, an 84-byte Host from dgy.
	/// </summary>
	internal unsafe static Host* cps(InitOptions* f)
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
					delete((void*)ptr);
				}
			}
		}
		return (Host*)(*(int*)((nint)f + 60));
	}

	/// <summary>
	/// Host keeps its presence word at offset 80; cpt sets bit 1 and cpv sets bit 16 (65536).
	/// </summary>
	internal unsafe static void cpt(Host* f)
	{
		*(int*)((nint)f + 80) |= 2;
	}

	internal unsafe static void cpv(Host* f)
	{
		*(int*)((nint)f + 80) |= 65536;
	}

	/// <summary>
	/// Reads the byte at offset 4 as a bool, so any nonzero byte counts as true; cpy does the same
	/// with the byte at offset 5.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool cpx(FromJs_LocalHistoryStateChange* f)
	{
		return *(byte*)((nint)f + 4) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool cpy(FromJs_LocalHistoryStateChange* f)
	{
		return *(byte*)((nint)f + 5) != 0;
	}

	/// <summary>
	/// These FromJs sub-message readers return a stored pointer at a fixed offset with no presence
	/// check; an empty slot yields null.
	/// </summary>
	internal unsafe static string_t* cpz(FromJs_OpenLink* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* cqa(FromJs_SendTransientSections* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	internal unsafe static string_t* cqb(FromJs_SetActiveDocumentEditor* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* cqc(FromJs_SetForegroundObject* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* cqd(FromJs_SetForegroundObject* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	/// <summary>
	/// When the Session slot at offset 4 is zero, the slot at offset 4 of avs is returned instead,
	/// so callers get avs's pointer rather than this message's null.
	/// </summary>
	internal unsafe static Session* cqe(FromJs_SendPresence* f)
	{
		uint num = (uint)(*(int*)((nint)f + 4));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avs + 4));
			num2 = num;
		}
		return (Session*)num2;
	}

	internal unsafe static string_t* cqf(FromJs_ExportToFile* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* cqg(FromJs_ExportToFile* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	/// <summary>
	/// Reads the ExportFileType enum at offset 16; cqi, declared after it, reads the pointer at
	/// offset 12.
	/// </summary>
	internal unsafe static ExportFileType cqh(FromJs_ExportToFile* f)
	{
		return (ExportFileType)(*(int*)((nint)f + 16));
	}

	internal unsafe static string_t* cqi(FromJs_ExportToFile* f)
	{
		return (string_t*)(*(int*)((nint)f + 12));
	}

	/// <summary>
	/// Tests only bit 0 of the word at offset 12, so a word of 3 reads as true and 2 reads as
	/// false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool cqj(FromJs_ImportFile* f)
	{
		return (byte)(*(int*)((nint)f + 12) & 1) != 0;
	}

	internal unsafe static string_t* cqk(FromJs_ImportFile* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* cql(FromJs_OpenObjectInNewWindow* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* cqm(FromJs_OpenObjectInNewWindow* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	internal unsafe static string_t* cqn(FromJs_PrintDocument* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	internal unsafe static string_t* cqo(FromJs_PrintDocument* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	internal unsafe static string_t* cqp(FromJs_DownloadFile* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	/// <summary>
	/// Tests bit 1 of the word at offset 20: 0x2 and 0x3 give true, while 0x1 gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool cqq(FromJs_DownloadFile* f)
	{
		return ((byte)(*(int*)((nint)f + 20) >> 1) & 1) != 0;
	}

	internal unsafe static string_t* cqr(FromJs_DownloadFile* f)
	{
		return (string_t*)(*(int*)((nint)f + 8));
	}

	/// <summary>
	/// Falls back to the slot at offset 12 of avr when this message's File slot is zero.
	/// </summary>
	internal unsafe static Message_File* cqs(FromJs_DownloadFile* f)
	{
		uint num = (uint)(*(int*)((nint)f + 12));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avr + 12));
			num2 = num;
		}
		return (Message_File*)num2;
	}

	internal unsafe static string_t* cqt(FromJs_SwitchAccount* f)
	{
		return (string_t*)(*(int*)((nint)f + 4));
	}

	/// <summary>
	/// Reads the byte at offset 4 as a bool; any nonzero byte is true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool cqu(FromJs_AlwaysShowSidebarChange* f)
	{
		return *(byte*)((nint)f + 4) != 0;
	}

	/// <summary>
	/// Returns the op enum at offset 4, and cqw returns the raw int at offset 8; neither checks
	/// presence.
	/// </summary>
	internal unsafe static FromJs_Op cqv(FromJs* f)
	{
		return (FromJs_Op)(*(int*)((nint)f + 4));
	}

	internal unsafe static int cqw(FromJs* f)
	{
		return *(int*)((nint)f + 8);
	}

	/// <summary>
	/// From here to crl every FromJs reader follows one rule: read its slot and, when zero, return
	/// the slot at the same offset of avq. For example, cqx uses offset 12, cqy 80 and crl 232.
	/// </summary>
	internal unsafe static FromJs_LocalHistoryStateChange* cqx(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 12));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 12));
			num2 = num;
		}
		return (FromJs_LocalHistoryStateChange*)num2;
	}

	internal unsafe static FromJs_OpenLink* cqy(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 80));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 80));
			num2 = num;
		}
		return (FromJs_OpenLink*)num2;
	}

	internal unsafe static FromJs_SendTransientSections* cqz(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 128));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 128));
			num2 = num;
		}
		return (FromJs_SendTransientSections*)num2;
	}

	/// <summary>
	/// Offset 136 holds a LoadData_Request, the same type cpi builds inside InitOptions.
	/// </summary>
	internal unsafe static LoadData_Request* cra(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 136));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 136));
			num2 = num;
		}
		return (LoadData_Request*)num2;
	}

	/// <summary>
	/// Offset 140 holds the CallHandler_Request whose handler and pointer cod and coe read.
	/// </summary>
	internal unsafe static CallHandler_Request* crb(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 140));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 140));
			num2 = num;
		}
		return (CallHandler_Request*)num2;
	}

	internal unsafe static FromJs_SetActiveDocumentEditor* crc(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 144));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 144));
			num2 = num;
		}
		return (FromJs_SetActiveDocumentEditor*)num2;
	}

	internal unsafe static FromJs_SetForegroundObject* crd(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 148));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 148));
			num2 = num;
		}
		return (FromJs_SetForegroundObject*)num2;
	}

	/// <summary>
	/// Offset 152 holds the presence message whose Session cqe unwraps with its own avs fallback,
	/// so two fallbacks can apply in turn.
	/// </summary>
	internal unsafe static FromJs_SendPresence* cre(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 152));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 152));
			num2 = num;
		}
		return (FromJs_SendPresence*)num2;
	}

	internal unsafe static FromJs_ExportToFile* crf(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 176));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 176));
			num2 = num;
		}
		return (FromJs_ExportToFile*)num2;
	}

	internal unsafe static FromJs_ImportFile* crg(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 180));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 180));
			num2 = num;
		}
		return (FromJs_ImportFile*)num2;
	}

	internal unsafe static FromJs_OpenObjectInNewWindow* crh(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 184));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 184));
			num2 = num;
		}
		return (FromJs_OpenObjectInNewWindow*)num2;
	}

	internal unsafe static FromJs_PrintDocument* cri(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 188));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 188));
			num2 = num;
		}
		return (FromJs_PrintDocument*)num2;
	}

	/// <summary>
	/// Offset 192 holds the DownloadFile message that cqp through cqs read.
	/// </summary>
	internal unsafe static FromJs_DownloadFile* crj(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 192));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 192));
			num2 = num;
		}
		return (FromJs_DownloadFile*)num2;
	}

	internal unsafe static FromJs_SwitchAccount* crk(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 200));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 200));
			num2 = num;
		}
		return (FromJs_SwitchAccount*)num2;
	}

	internal unsafe static FromJs_AlwaysShowSidebarChange* crl(FromJs* f)
	{
		uint num = (uint)(*(int*)((nint)f + 232));
		uint num2;
		if (num != 0)
		{
			num2 = num;
		}
		else
		{
			num = (uint)(*(int*)((nint)avq + 232));
			num2 = num;
		}
		return (FromJs_AlwaysShowSidebarChange*)num2;
	}

	/// <summary>
	/// The ExportToFile response keeps its presence word at offset 12; crn sets bit 0 and writes
	/// the bool byte at offset 4.
	/// </summary>
	internal unsafe static void crm(FromJsResponse_ExportToFile* f)
	{
		*(int*)((nint)f + 12) |= 1;
	}

	internal unsafe static void crn(FromJsResponse_ExportToFile* f, [MarshalAs(UnmanagedType.U1)] bool value)
	{
		*(int*)((nint)f + 12) |= 1;
		*(bool*)((nint)f + 4) = value;
	}

	/// <summary>
	/// The ImportFile response keeps its presence word at offset 16; cro and crq set bits 0 and 1
	/// without values.
	/// </summary>
	internal unsafe static void cro(FromJsResponse_ImportFile* f)
	{
		*(int*)((nint)f + 16) |= 1;
	}

	internal unsafe static void crq(FromJsResponse_ImportFile* f)
	{
		*(int*)((nint)f + 16) |= 2;
	}

	/// <summary>
	/// The PrintDocument response has the same layout as the export response: presence at 12, bool
	/// at byte 4.
	/// </summary>
	internal unsafe static void crs(FromJsResponse_PrintDocument* f)
	{
		*(int*)((nint)f + 12) |= 1;
	}

	internal unsafe static void crt(FromJsResponse_PrintDocument* f, [MarshalAs(UnmanagedType.U1)] bool value)
	{
		*(int*)((nint)f + 12) |= 1;
		*(bool*)((nint)f + 4) = value;
	}

	/// <summary>
	/// FromJsResponse keeps its presence word at offset 40, where bit 0 guards the child pointer at
	/// offset 4.
	/// </summary>
	internal unsafe static void cru(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 1;
	}

	/// <summary>
	/// ANDing with -2 clears only bit 0 and keeps the rest; for example, 0b1011 becomes 0b1010.
	/// </summary>
	internal unsafe static void crv(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) &= -2;
	}

	/// <summary>
	/// Clears bit 0, takes the pointer at offset 4 and zeroes that slot, so the caller now owns the
	/// child and the message no longer refers to it. A second call returns null.
	/// </summary>
	internal unsafe static LoadData_Response* crw(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) &= -2;
		int result = *(int*)((nint)f + 4);
		*(int*)((nint)f + 4) = 0;
		return (LoadData_Response*)result;
	}

	internal unsafe static void cry(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 2;
	}

	/// <summary>
	/// Lazy pattern on bit 1: slot 8, a 28-byte CallHandler_Response from dgc, whose fields cof to
	/// cok fill.
	/// </summary>
	internal unsafe static CallHandler_Response* crz(FromJsResponse* f)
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
					delete((void*)ptr);
				}
			}
		}
		return (CallHandler_Response*)(*(int*)((nint)f + 8));
	}

	internal unsafe static void csa(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 8;
	}

	/// <summary>
	/// Bit 3 (8), slot 16, a 16-byte export response from dfw.
	/// </summary>
	internal unsafe static FromJsResponse_ExportToFile* csb(FromJsResponse* f)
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
					delete((void*)ptr);
				}
			}
		}
		return (FromJsResponse_ExportToFile*)(*(int*)((nint)f + 16));
	}

	internal unsafe static void csc(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 16;
	}

	/// <summary>
	/// Bit 4 (16), slot 20, a 20-byte import response from dfr.
	/// </summary>
	internal unsafe static FromJsResponse_ImportFile* csd(FromJsResponse* f)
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
					delete((void*)ptr);
				}
			}
		}
		return (FromJsResponse_ImportFile*)(*(int*)((nint)f + 20));
	}

	internal unsafe static void cse(FromJsResponse* f)
	{
		*(int*)((nint)f + 40) |= 32;
	}

	/// <summary>
	/// Bit 5 (32), slot 24, a 16-byte print response from dfx.
	/// </summary>
	internal unsafe static FromJsResponse_PrintDocument* csf(FromJsResponse* f)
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
					delete((void*)ptr);
				}
			}
		}
		return (FromJsResponse_PrintDocument*)(*(int*)((nint)f + 24));
	}

	internal unsafe static void csg(ToJs_UpdateFromHandler* f)
	{
		*(int*)((nint)f + 12) |= 1;
	}

	/// <summary>
	/// Same ChangesData creation as cok, 136 bytes via deo, but stored at offset 4 under bit 0 of
	/// the word at offset 12.
	/// </summary>
	internal unsafe static ChangesData* csh(ToJs_UpdateFromHandler* f)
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
					delete((void*)ptr);
				}
			}
		}
		return (ChangesData*)(*(int*)((nint)f + 4));
	}

	/// <summary>
	/// InvokeKeyboardShortcut keeps its presence word at offset 16; bit 0 is a flag only, and bit 1
	/// guards the value at offset 8.
	/// </summary>
	internal unsafe static void csi(ToJs_InvokeKeyboardShortcut* f)
	{
		*(int*)((nint)f + 16) |= 1;
	}

	internal unsafe static void csk(ToJs_InvokeKeyboardShortcut* f)
	{
		*(int*)((nint)f + 16) |= 2;
	}

	/// <summary>
	/// Stores the uint through an int cast, keeping all 32 bits; for example, 0xFFFFFFFF lands in
	/// the slot as -1.
	/// </summary>
	internal unsafe static void csl(ToJs_InvokeKeyboardShortcut* f, uint value)
	{
		*(int*)((nint)f + 16) |= 2;
		*(int*)((nint)f + 8) = (int)value;
	}

	/// <summary>
	/// Sets bit 0 of the presence word at offset 12 without writing any value.
	/// </summary>
	internal unsafe static void csm(ToJs_UpdateLinkedAccountData* f)
	{
		*(int*)((nint)f + 12) |= 1;
	}
}
