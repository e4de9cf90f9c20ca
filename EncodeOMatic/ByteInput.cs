namespace EncodeOMatic {

/// <summary>
/// Head of a pipeline that holds fixed bytes, as StringInput holds a string.
/// </summary>
public class ByteInput : IInput
{
    public ByteInput(byte[] bytes)
    {
	mBytes = bytes ;
    }

    public byte[] Data
    {
	get
	{
	    return mBytes ;
	}
    }

    // The bytes never change, so the event is never raised.
    public event System.EventHandler InputChanged ;

    byte[] mBytes ;
}
}
