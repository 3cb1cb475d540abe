/*
 * Holds the image and target URL for a clickable billboard, and opens that URL on a worker thread
 * when clicked while the shared billboard control shows a wait cursor; the default variant ignores
 * clicks.
 */
using System.Windows.Forms;
using System.Drawing;


namespace Rendavan.Billboard
{
	public class Billboard
	{
    private static bool exited = false;
    public static bool Exited
    {
      get{ return exited; }
      set{ exited = value; }
    }
    
		protected System.Diagnostics.Process clickProc = null;
    private Image image = Rendavan.Gui.Util.ResourceManager.DefaultBillboard;
		private string url = null;

		public Billboard()
		{
		}

    public Image BillboardImage
    {
      get{  return image; }
      set{	image = value; }
    }

    public string URL
    {
      get{ return url; }
      set{	url = value; }
    }

    public Cursor Cursor
    {
      get{ return Cursors.Hand; }
    }

    public void OnClick()
    {
      // Runs the URL launch on a new thread so OnClick returns at once while RunURL works.
      System.Threading.Thread thread = new System.Threading.Thread( new System.Threading.ThreadStart( _OnClick ) );
      thread.Start();
    }

		public virtual void _OnClick()
		{
			if(URL != null)
			{
        Cursor savedCursor;
        // Locking on this makes overlapping clicks on one billboard run one after another, so each
        // saved cursor is restored before the next click saves it.
        lock( this )
        {
          savedCursor = BillboardManager.Instance.BillboardControl.Cursor;
          try
          {
            BillboardManager.Instance.BillboardControl.Cursor = Cursors.WaitCursor;
            Rendavan.Util.URLUtility.RunURL(url);            
          }
          finally
          {
            BillboardManager.Instance.BillboardControl.Cursor = savedCursor;
          }
        }
      }
		}
	}

  public class DefaultBillboard : Billboard
  {
    public override void _OnClick(){}
  }
}
