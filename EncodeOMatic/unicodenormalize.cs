/*
 * Reads the source's bytes as UTF-8, normalizes the text with
 * NationalLanguageSupportUtilities.NormalizeString, and returns the result as UTF-8 again,
 * recomputed on each read of Data. The single setting selects the form as "c", "d", "kc" or "kd"
 * and is stored as a NormalizeType. Setting Source moves the InputChanged subscription, and both
 * that and a setting change raise InputChanged. Invert swaps composed and decomposed forms.
 */
using System.Text ;
using System.Collections ;

namespace EncodeOMatic {

class UnicodeNormalize : IInput, IOutput, IConfigurable, ICreated, IDependant, IInvertible
{
    const string sType = "allow-unassigned" ;

    IInput mSource ;
    /// <summary>
    /// Kept so the same handler instance is added to and removed from each source.
    /// </summary>
    System.EventHandler mEventHandler ;
    NormalizeType mType ;
    IPipeFactory mFactory ;

    public UnicodeNormalize(IPipeFactory factory)
    {
	mEventHandler = new System.EventHandler(SourceChanged) ;
	// Runs before mFactory is set; the InputChanged raised here reaches no subscriber yet, and the
	// form starts as NormalizationC.
	SetValue(sType, GetDefaultValue(sType)) ;
	mFactory = factory ;
    }

    public IPipeFactory GetFactory()
    {
	return mFactory ;
    }

    /// <summary>
    /// Recurses up the chain: true when input is the direct source or any IDependant further
    /// upstream reports it; the walk stops at the first source that is not IDependant.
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
	// The inverse comes from this instance's factory with the same source; its form is then
	// swapped, e.g. "kc" becomes "kd".
	UnicodeNormalize inv = (UnicodeNormalize) mFactory.Create() ;
	inv.Source = Source ;

	switch (GetValue(sType))
	{
        case "c":
	    inv.SetValue(sType, "d") ;
	    break ;

        case "d":
	    inv.SetValue(sType, "c") ;
	    break ;

        case "kc":
	    inv.SetValue(sType, "kd") ;
	    break ;

        case "kd":
	    inv.SetValue(sType, "kc") ;
	    break ;
	}

	return inv ;
    }

    public IInput Source
    {
        get 
	{ 
	    return mSource ; 
	}

        // Unsubscribes from the old source before replacing it, then raises InputChanged even when
        // the new source is null.
        set
	{ 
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
        throw new System.Exception("Drain not supported in UnicodeNormalize class.") ;
    }

    public byte[] Data
    {
        // With no source set, reading mSource.Data throws NullReferenceException.
        get { return Encoding.UTF8.GetBytes(NationalLanguageSupportUtilities.NormalizeString(mType, Encoding.UTF8.GetString(mSource.Data))) ; }
    }

    public event System.EventHandler InputChanged ;

    /// <summary>
    /// An unknown form value throws ConfigurableSyntaxException before mType changes, so the old
    /// form is kept and no event fires.
    /// </summary>
    public void SetValue(string name, string val)
    {
	switch (name)
	{
	case sType:
	    switch (val)
	    {
	    case "c":
		mType = NormalizeType.NormalizationC ;
		break ;

	    case "d":
		mType = NormalizeType.NormalizationD ;
		break ;

	    case "kc":
		mType = NormalizeType.NormalizationKC ;
		break ;

	    case "kd":
		mType = NormalizeType.NormalizationKD ;
		break ;

	    default:
		throw new EncodeOMatic.ConfigurableSyntaxException(name, val, GetDescription(name)) ;
	    }

	    SourceChanged(this, null) ;
	    break ;

	default:
	    throw new System.Exception("UnicodeNormalize: Invalid name \"" + name + "\".") ;
	}
    }

    public string GetValue(string name)
    {
	switch (name)
	{
	case sType:
	    switch (mType)
	    {
	    case NormalizeType.NormalizationC:
		return "c" ;

	    case NormalizeType.NormalizationD:
		return "d" ;

	    case NormalizeType.NormalizationKC:
		return "kc" ;

	    case NormalizeType.NormalizationKD:
		return "kd" ;

	    default:
		return "ERROROROROROROR!" ;
	    }
	}

	throw new System.Exception("UnicodeNormalize: Invalid name \"" + name + "\".") ;
    }

    public string GetDescription(string name)
    {
	switch (name)
	{
	case sType:
	    return "The type of Unicode Normalization to perform.  Valid values are \"c\" to indicate canonical precomposed normalization, \"d\" to indicate canonical decomposed normalization, \"kc\" to indicate canonical precomposed compatibility normalization, and \"kd\" to indicate canonical decomposed compatibility normalization." ;
	}

	throw new System.Exception("UnicodeNormalize: Invalid name \"" + name + "\".") ;

    }
    public string GetDefaultValue(string name)
    {
	switch (name)
	{
	case sType:
	    return "c" ;
	}

	throw new System.Exception("UnicodeNormalize: Invalid name \"" + name + "\".") ;

    }
    public IList GetAvailableValues()
    {
	IList list = new ArrayList() ;
	list.Add(sType) ;
	return list ;
    }

    private void SourceChanged(object o, System.EventArgs e)
    {
	if (InputChanged != null)
	    InputChanged(this, e) ;
    }
}
}
