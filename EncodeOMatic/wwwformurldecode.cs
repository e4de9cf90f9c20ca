/*
 * URL-decodes its source: Data turns the source bytes into a string with StreamPipe.ConvertToUtf8,
 * decodes it with HttpUtility.UrlDecode, and returns the UTF-8 bytes of the result, recomputed on
 * each read. Setting Source moves the InputChanged subscription to the new source, and source
 * changes are forwarded as this object's InputChanged. Invert returns a WWWFormURLEncode on the
 * same source.
 */
using System.Web ;

namespace EncodeOMatic {

class WWWFormURLDecode : IInput, IOutput, ICreated, IDependant, IInvertible
{
    IInput mSource ;
    System.EventHandler mEventHandler ;
    IPipeFactory mFactory ;

    public WWWFormURLDecode(IPipeFactory factory) 
    {
	mEventHandler = new System.EventHandler(SourceChanged) ;
	mFactory = factory ;
    }

    public IPipeFactory GetFactory()
    {
	return mFactory ;
    }

    /// <summary>
    /// True when input is the direct source or any IDependant further upstream reports it.
    /// </summary>
    public bool HasSource(IInput input)
    {
	IDependant sourceIsDependant = mSource as IDependant ;
	return HasDirectSource(input) || (sourceIsDependant != null && sourceIsDependant.HasSource(input)) ;
    }

    public bool HasDirectSource(IInput input)
    {
	return mSource == input ;
    }

    public IInvertible Invert()
    {
	WWWFormURLEncode inv = (WWWFormURLEncode) new WWWFormURLEncodeFactory().Create() ;
	inv.Source = Source ;

	return inv ;
    }

    public IInput Source
    {
        get 
	{ 
	    return mSource ; 
	}

        // The old subscription is dropped first so the previous source no longer triggers this
        // stage.
        set { 
	    if (mSource != null)
	    {
		mSource.InputChanged -= mEventHandler ;
	    }

	    mSource = value ; 

	    if (mSource != null)
	    {
		mSource.InputChanged += mEventHandler ;
	    }

	    SourceChanged(this, null) ;
	}
    }

    public long Drain()
    {
        throw new System.Exception("Drain not supported in WWWFormURLDecode class.") ;
    }

    public byte[] Data
    {
        get { 
	    // UrlDecode turns '+' into a space and %XX into bytes, so "a+b%26c" becomes "a b&c".
	    return System.Text.Encoding.UTF8.GetBytes(HttpUtility.UrlDecode(StreamPipe.ConvertToUtf8(mSource.Data))) ;
        }
    }

    public event System.EventHandler InputChanged ;

    private void SourceChanged(object o, System.EventArgs e)
    {
	if (InputChanged != null)
	    InputChanged(this, e) ;
    }
}
}
