using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Plays a movie of a set number of frames and calls endOfMovieAction once at its end.
/// </summary>
public class GAFHandler : MonoBehaviour {

	public UnityEvent endOfMovieAction;
	// Frames of the movie.
	public int frames;

	bool ended;

	void Update() {
		if(ended) {
			return;
		}
		frames--;
		if(frames <= 0) {
			ended = true;
			if(endOfMovieAction != null) {
				endOfMovieAction.Invoke();
			}
		}
	}
}
