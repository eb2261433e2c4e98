using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BelbeTec.Business
{
	/// <summary>
	/// UI control for showing both an image and an URL text with the same link.
	/// </summary>
	public class ImageTextLink : WebControl
	{
		protected HyperLink lnkImage = null;
		protected HyperLink lnkText = null;

		private string _imageUrl = string.Empty;
		private string _text = string.Empty;
		private string _url = string.Empty;
		private string _onClick = string.Empty;

		/// <summary>
		/// Create controls.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Properties must be set before child controls are created; values assigned later are
			// not copied into the links.
			lnkImage = new HyperLink();
			lnkImage.NavigateUrl = _url;
			lnkImage.ImageUrl = _imageUrl;
			lnkImage.Target = "new";
			// The onclick attribute is added only when a script is given, since an empty string
			// means no handler.
			if (_onClick != string.Empty)
			{
				lnkImage.Attributes.Add("onclick",_onClick);
			}
			Controls.Add(lnkImage);

			lnkText = new HyperLink();
			lnkText.ForeColor = Color.Black;
			lnkText.Font.Underline = true;
			lnkText.NavigateUrl = _url;
			lnkText.Text = _text;
			// Both links open in the same named window "new", so repeated clicks reuse one window
			// instead of opening more.
			lnkText.Target = "new";
			if (_onClick != string.Empty)
			{
				lnkText.Attributes.Add("onclick",_onClick);
			}
			Controls.Add(lnkText);
		}


		/// <summary>
		/// Render HTML.
		/// </summary>
		/// <param name="writer">Information printed on screen.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Render can run without a prior CreateChildControls, so the links are built here when
			// needed.
			EnsureChildControls();
			lnkImage.RenderControl(writer);
			lnkText.RenderControl(writer);
		}

		/// <summary>
		/// Image url.
		/// </summary>
		public string ImageUrl
		{
			get{return _imageUrl;}
			set{_imageUrl = value;}
		}

		/// <summary>
		/// Link text.
		/// </summary>
		public string Text
		{
			get{return _text;}
			set{_text = value;}
		}

		/// <summary>
		/// Url.
		/// </summary>
		public string NavigateUrl
		{
			get{return _url;}
			set{_url = value;}
		}

		/// <summary>
		/// On click script.
		/// </summary>
		public string OnClick
		{
			get{return _onClick;}
			set{_onClick = value;}
		}		
	}
}
