/*
 * URL-encodes its source: Data reads the source bytes as UTF-8, encodes the text with
 * HttpUtility.UrlEncode, and returns the UTF-8 bytes of the result, recomputed on each read.
 * Setting Source moves the InputChanged subscription to the new source, and source changes are
 * forwarded as this object's InputChanged. Invert returns a WWWFormURLDecode on the same source.
 */
using System.Web ;

namespace EncodeOMatic {

class WWWFormURLEncode : IInput, IOutput, ICreated, IDependant, IInvertible
{
    IInput mSource ;
    System.EventHandler mEventHandler ;
    IPipeFactory mFactory ;

    public WWWFormURLEncode(IPipeFactory factory) 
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
	WWWFormURLDecode inv = (WWWFormURLDecode) new WWWFormURLDecodeFactory().Create() ;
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
        throw new System.Exception("Drain not supported in WWWFormURLEncode class.") ;
    }

    public byte[] Data
    {
        get 
	{ 
	    // UrlEncode writes a space as '+' and reserved characters as %XX, so "a b&c" becomes
	    // "a+b%26c".
	    return System.Text.Encoding.UTF8.GetBytes(HttpUtility.UrlEncode(System.Text.Encoding.UTF8.GetString(mSource.Data))) ;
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
