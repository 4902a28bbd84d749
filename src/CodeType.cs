namespace MyUtilSpace
{
	// How CoderDecoderClass codes a stream: Type1 with the plain pass string,
	// V8 and V8s each with their own pass string and a length/checksum header.
	public enum CodeType
	{
		Type1,
		V8,
		V8s
	}
}
