/*
 * Shows the event title texture as a sprite on this Image and passes the texture's name on to the
 * diagram controller found under the event canvas.
 */
using UnityEngine;
using UnityEngine.UI;
public class CurrentEventTitleSpriteController : MonoBehaviour {
	
	private Image _image;
    private CurrentEventFeynmanController _currentEventFeynmanController;
	
	
	void Start() {
		_image = GetComponent<Image>();
		_currentEventFeynmanController = Utility.GetEventCanvasII().GetComponentInChildren<CurrentEventFeynmanController>();
	}
	
	
	public void SetImage(Texture texture){
		_image.sprite = Sprite.Create ((Texture2D) texture, new Rect(0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f));
		_currentEventFeynmanController.SetImage (texture.name);
	}
}
