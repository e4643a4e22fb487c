/*
 * Shows an image downloaded from a URL as a Sprite, either on a UI Image or on a SpriteRenderer
 * added on demand. Setting URL while playing calls LoadImage, which starts the download coroutine.
 * On success, the texture size is stored and the new sprite goes to the target chosen by isUI.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace library.render
{
	public class ExternalSprite : MonoBehaviour
	{
		[SerializeField] protected Sprite sprite;
		[SerializeField] protected int width;
		[SerializeField] protected	int height;
		[SerializeField] protected SpriteRenderer spRenderer;
		[SerializeField] protected bool isUI;
		[SerializeField] protected Image image;
		[SerializeField] protected string url=string.Empty;
		
		public Image Image {
			get {
				return image;
			}
			set {
				image = value;
			}
		}

		public bool IsUI {
			get{ 
				return isUI;
			}
			set{
				isUI = value;
			}
		}
		
		public string URL {
			get{ 
				{
					return url;
				}
			}
			set{
				url = value;
				// Outside play mode only the field is stored; loading then needs a later LoadImage
				// call or a set while playing.
				if (Application.isPlaying) {
					LoadImage();
				} 
			}
		}
		
		public Sprite SpriteImage {
			get{ 
				return sprite;
			}
			set{
				sprite = value;
			}
		}
		
		public int Width {
			get{
				return width;
			}
			set {
				width = value;
			}
		}
		
		public int Height {
			get{
				return height;
			}
			set {
				height = value;
			}
		}

		public void LoadImage()
		{
			if(!isUI && spRenderer == null)
			{
				spRenderer = gameObject.AddComponent<SpriteRenderer>();
			}

			StartCoroutine(downloadTexture());
		}
		
		IEnumerator downloadTexture()
		{

			// An empty or null url ends the coroutine without downloading; a failed request is
			// only logged and leaves the sprite as it was.
			if(string.IsNullOrEmpty(url))
			{
				yield break;
			}

			using (WWW request = new WWW(url))
			{
				yield return request;
				if(!string.IsNullOrEmpty(request.error))
				{
					Debug.Log("ERROR: " + request.error + ", URL: "+ url);
				}
				else
				{
					Texture2D texture = request.texture;
					width = texture.width;
					height = texture.height;
					Rect rec = new Rect(0,0,width,height);
					//create sprite out of url
					sprite = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f), 100);
					if(isUI)
					{
						Image.sprite = sprite;
					}
					else
					{
						spRenderer.sprite = sprite;
						spRenderer.sortingOrder = 11;
					}

				}
				
			}
		}
		
	}

}
