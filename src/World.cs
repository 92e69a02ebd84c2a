/*
 * Manages a level map: objects tagged "Path" that carry a LevelButton are gathered, sorted left to
 * right by local x, and kept in two parallel lists. ShowPath finds the button nearest a camera x,
 * unlocks the earlier ones at once, then a coroutine reveals the rest one hop at a time while
 * redrawing the connecting line. HidePath stops that reveal, plays the hide animations, collapses
 * the line and locks every button. BuildPathLine chains the optional Previous button, the level
 * buttons and the optional Next button into the vertices of a child CurveLineRenderer, adding
 * corner points where the path turns.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Collections;

/// <summary>
/// **WORLD**
///
/// This script handles the levels. As the player scrolls through the world, the levels are unlocked.
/// </summary>
public class World : MonoBehaviour {

	/// <summary>
	/// Same order and length as buttonPositions, both rebuilt together by GetButtons.
	/// </summary>
	public List<LevelButton> buttons {
		get {
			return this.theButtons;
		}
	}
	public List<float>		 buttonPositions {
		get {
			return this.theButtonPositions;
		}
	}

	public Color	uiColor;
	public float	minCamera;
	public float	maxCamera;
	public float	lockedCamera;

	public Transform	PreviousButton;

	public Transform	NextButton;

	private List<float>		theButtonPositions;
	private List<LevelButton> theButtons;

	/// <summary>
	/// Index of the next button to reveal; it ends at Count + 1 once the reveal has passed the Next
	/// button.
	/// </summary>
	private int			theShowPathHop;

	private bool hasPreviousButton {
		get {
			return null != this.PreviousButton && this.PreviousButton.gameObject.activeSelf;
		}
	}
	private bool hasNextButton {
		get {
			return null != this.NextButton && this.NextButton.gameObject.activeSelf;
		}
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake() {
		this.GetButtons();
	}

	/// <summary>
	/// Finds all level buttons on the map and stores them in theButtons and
	/// their positions in theButtonPositions.
	/// </summary>
	public void GetButtons() {
		this.theButtonPositions = new List<float>();
		this.theButtons			= new List<LevelButton>();
		GameObject[] 	buttons = GameObject.FindGameObjectsWithTag("Path");
		System.Array.Sort(buttons, delegate(GameObject button1, GameObject button2) {
			if(button1.transform.localPosition.x < button2.transform.localPosition.x) {
				return -1;
			} else if(button1.transform.localPosition.x > button2.transform.localPosition.x) {
				return 1;
			}
			return 0;
		});
		for(var i = 0; i < buttons.Length; i++) {
			LevelButton levelButton = buttons[i].GetComponent<LevelButton>();
			// Tagged objects without a LevelButton are skipped, which keeps the two lists aligned
			// index by index.
			if(null != levelButton) {
				this.theButtonPositions.Add(buttons[i].transform.localPosition.x);
				this.theButtons.Add(levelButton);
			}
		}
	}

	/// <summary>
	/// Index 0 also shows Previous, and index Count, one past the last button, shows Next, so hops
	/// 0 to Count cover the whole path.
	/// </summary>
	private void ShowPathButton(int index) {
        if (index >= 0 && index < this.buttons.Count) {
            this.buttons[index].UnlockContent();
        }
        if (index == 0 && this.hasPreviousButton) {
			this.PreviousButton.GetComponent<Animator>().Play("Show");
		}
		if (index == this.theButtons.Count && this.hasNextButton) {
			this.NextButton.GetComponent<Animator>().Play("Show");
		}
	}

	IEnumerator ShowPathStepCoroutine(float delay) {
		// Runs at least once even with no buttons; the delay shrinks each step, for example 0.2,
		// 0.176, 0.155 seconds.
		do {
			this.ShowPathButton(this.theShowPathHop);
			this.theShowPathHop++;
            // BuildPathLine counts the Previous segment as the first hop, so the line grows one
            // segment per revealed button.
            this.BuildPathLine(this.theShowPathHop);
			yield return new WaitForSeconds(delay);
			delay *= 0.88f;
		} while(this.theShowPathHop <= this.theButtons.Count);
	}

	/// <summary>
	/// Starts showing path starting with the closest level to the given camera position
	/// </summary>
	/// <param name="cameraX">Camera x.</param>
	public void ShowPath(float cameraX) {
		var index = 0;
		var distance = float.MaxValue;
		// Starts at 1, so index 0 is kept only when there are fewer than two buttons; with
		// positions [0, 10, 20] and cameraX 0, index becomes 1.
		for(var i = 1; i < this.theButtonPositions.Count; i++) {
			var tempDistance = Mathf.Abs(cameraX - this.theButtonPositions[i]);
			if(tempDistance < distance) {
				distance = tempDistance;
				index = i;
			}
		}
		
		var nearestIndex = index;
		
		// Walks back while buttons stay within 8 units of the nearest one; with [0, 5, 10] and
		// nearest 2, 5 is included and 0 stops the walk, giving index 1.
		for(var i = index - 1; i >= 0; i--) {
			if(Mathf.Abs(this.theButtonPositions[nearestIndex] - this.theButtonPositions[i]) > 8) {
				break;
			} else {
				index--;
			}
		}
		
		for(var i = 0; i < index; i++) {
			this.ShowPathButton(i);
		}
		
		this.theShowPathHop = index;
		// Stops any earlier reveal so repeated calls do not run two coroutines on the same
		// counter.
		this.StopAllCoroutines();
		this.StartCoroutine(this.ShowPathStepCoroutine(0.2f));
	}

	/// <summary>
	/// Hides the path.
	/// </summary>
	public void HidePath() {
        this.StopAllCoroutines();
        if (this.hasPreviousButton) {
            this.PreviousButton.GetComponent<Animator>().Play("Hide");
        }
        // Next is hidden only if the reveal got past Count, meaning it was shown.
        if (this.theShowPathHop > this.theButtons.Count && this.hasNextButton) {
            this.NextButton.GetComponent<Animator>().Play("Hide");
        }
        // Zero hops leaves the line as a single point at the origin.
        this.BuildPathLine(0);
        foreach (LevelButton button in this.theButtons) {
			button.LockContent();
		}
	}

    private bool IsStraightPath(LevelPathDirection inDir, LevelPathDirection outDir) {
        return outDir == LevelPathDirection.Right && inDir == LevelPathDirection.Left ||
               outDir == LevelPathDirection.Down && inDir == LevelPathDirection.Up ||
               outDir == LevelPathDirection.Left && inDir == LevelPathDirection.Right ||
               outDir == LevelPathDirection.Up && inDir == LevelPathDirection.Down;
    }

    /// <summary>
    /// Adds an elbow point aligned with the from button's out direction, then the target itself
    /// unless the path continues straight; a from object without a LevelButton links directly to
    /// the target.
    /// </summary>
    private void AddToPathLine(Transform from, Transform to, List<Vector3> into) {
        LevelButton fromButton = from.GetComponent<LevelButton>();
        LevelButton toButton   = to.GetComponent<LevelButton>();
        if (null != fromButton) {
            LevelPathDirection outDirection = fromButton.pathOutDirection;
            switch (outDirection) {
            case LevelPathDirection.Up:
            case LevelPathDirection.Down:
                into.Add(new Vector3(from.position.x, to.position.y, 0));
                break;
            case LevelPathDirection.Right:
            case LevelPathDirection.Left:
                into.Add(new Vector3(to.position.x, from.position.y, 0));
                break;
            }
            if (toButton != null && !this.IsStraightPath(outDirection, toButton.pathInDirection)) {
                into.Add(new Vector3(to.position.x, to.position.y, 0));
            }
        } else {
            into.Add(to.position);
        }
    }

    /// <summary>
    /// Based on how many levels are open.
    /// </summary>
    /// <param name="maxHops">Max number of segments to draw (start from 1 because of previous button)</param>
    public void BuildPathLine(int maxHops) {
        GameObject pathLine = null;
        // Only direct children are searched for the "PathLine" name.
        foreach (Transform child in this.transform) {
            if (child.name == "PathLine") {
                pathLine = child.gameObject;
                break;
            }
        }
        if (null != pathLine) {
            CurveLineRenderer lineRenderer = pathLine.GetComponent<CurveLineRenderer>();
            if (null != lineRenderer) {
                lineRenderer.ClearVertices();
                List<Vector3> points = new List<Vector3>();

                var hopCounter = 0;
                
                List<Transform> allButtons = new List<Transform>();
                if (this.hasPreviousButton) {
                    allButtons.Add(this.PreviousButton);
                }
                for(var i = 0; i < theButtons.Count; i++) {
                    allButtons.Add(this.theButtons[i].transform);
                }
                if (this.hasNextButton) {
                    allButtons.Add(this.NextButton);
                }
                
                // Each consecutive pair is one hop, and maxHops caps how many are drawn.
                for(var i = 0; i < allButtons.Count - 1; i++) {
                    if(maxHops == hopCounter) {
                        break;
                    }
                    hopCounter++;
                    var from = allButtons[i];
                    var to   = allButtons[i + 1];
                    
                    // The first hop also seeds the polyline with its start position.
                    if(i == 0) {
                        points.Add(from.position);
                        this.AddToPathLine(from, to, points);
                    } else if(from == this.NextButton) {
                        continue;
                    } else {
                        this.AddToPathLine(from, to, points);
                    }
                }
                
                // The renderer always receives at least one vertex.
                if (0 == points.Count) {
                    points.Add(Vector3.zero);
                }
                lineRenderer.SetVertices(points);
            } else {
                Debug.LogError("[Adventure] Path found without line renderer!");
            }
        } else {
           Debug.Log("[Adventure] No path found to draw line on. Is this intentional?");
        }
    }
}
