/*
 * Holds one temporary attachment; Newtonsoft.Json maps its public fields to the upper-case keys
 * ID, FILENAME and FILETYPE.
 */
using Newtonsoft.Json;

namespace Common.Core.Model
{
	/// <summary>
	/// Временные вложения
	/// </summary>
	public class AttachmentTempFile
	{
		[JsonProperty("ID")]
		public string Id;
		[JsonProperty("FILENAME")]
		public string FileName;
		[JsonProperty("FILETYPE")]
		public string FileType;
	}
}
