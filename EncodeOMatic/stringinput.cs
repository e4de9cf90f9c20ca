/*
 * Pipe input that holds a string and exposes it as UTF-8 bytes through Data; SetStringInput
 * replaces the string and raises InputChanged, while the constructor sets it silently.
 */
using System.Text ;

namespace EncodeOMatic {

public class StringInput : IInput
{
    public StringInput(string input)
    {
	mInput = input ;
    }

    public void SetStringInput(string input)
    {
	mInput = input ;
	SourceChanged(this, null) ;
    }

    private void SourceChanged(object o, System.EventArgs e)
    {
	if (InputChanged != null)
	    InputChanged(this, e) ;
    }

    public byte[] Data
    {
	get
	{
	    return Encoding.UTF8.GetBytes(mInput) ;
	}
    }

    public event System.EventHandler InputChanged ;

    string mInput ;
}
}
