namespace IxneVia.Client.CommonUtils;

using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Copies blittable or marshalable structs to and from streams using their unmanaged layout, so the
/// byte count per record is Marshal.SizeOf of the type.
/// </summary>
public static class StructUtils
{
	public static T ReadStructure<T>(Stream i_InputStream) where T : struct
	{
		var sizeOfStruct = Marshal.SizeOf(typeof (T));
		var buffer = new byte[sizeOfStruct];

		// Reads until the buffer is full; if the stream ends first, the tail of the buffer stays
		// zeroed, and those zeros are marshaled into the struct.
		var offset = 0;
		int read;
		while (offset < sizeOfStruct && (read = i_InputStream.Read(buffer, offset, sizeOfStruct - offset)) > 0)
			offset += read;

		var pBuffer = Marshal.AllocHGlobal(sizeOfStruct);
		Marshal.Copy(buffer, 0, pBuffer, sizeOfStruct);

		var structure = Marshal.PtrToStructure(pBuffer, typeof (T));
		Marshal.FreeHGlobal(pBuffer);

		return (T)structure;
	}

	public static void WriteStructure<T>(Stream i_TargetStream, T structure) where T : struct
	{
		var sizeOfStruct = Marshal.SizeOf(typeof (T));
		var buffer = new byte[sizeOfStruct];

		var pStr = Marshal.AllocHGlobal(sizeOfStruct);
		// Passing false because the freshly allocated memory holds no unmanaged fields to free
		// before the struct is written into it.
		Marshal.StructureToPtr(structure, pStr, false);

		Marshal.Copy(pStr, buffer, 0, sizeOfStruct);
		Marshal.FreeHGlobal(pStr);

		i_TargetStream.Write(buffer, 0, sizeOfStruct);
	}
}
