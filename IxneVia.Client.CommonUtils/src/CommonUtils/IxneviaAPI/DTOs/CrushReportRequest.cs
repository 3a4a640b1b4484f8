/*
 * Holds a report request as public fields: recipient, subject, message and attached files, each
 * carrying a name, content type and Base64 data.
 */
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs
{
	public class CrushReportRequest
	{
		public string To;
		public string Subject;
        public string Message;
		public List<CrushReportFile> Files;
	}

	public class CrushReportFile
	{
		public string FileName;
		public string ContentType;
		public string FileDataBase64;
	}
}
