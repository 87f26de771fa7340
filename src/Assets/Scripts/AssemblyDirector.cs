using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;
using TextMeshProUGUI = TMPro.TextMeshProUGUI;


public class AssemblyDirector: MonoBehaviour
{
	[Tooltip("ScriptableObject providing custom UI elements and animation-related variables.")]
	public AssemblyData assemblyData;
	[Tooltip("Override value for step to start at. Leave at 0 to start assembly from the start.")]
	public int startAtStep = 0;
	[Tooltip("Whether or not to show the assembly tutorial when the app starts.")]
	public bool showTutorial;
	[Header("Scene Objects")]
	[Tooltip("Root of all UI elements in the scene.")]
	public GameObject ui;
	[Tooltip("Parent of assembly visualizer assets.")]
	public GameObject origin;
	[Tooltip("Point where the cameras looks at while moving around.")]
	public Transform cameraFocalPoint;
	[Tooltip("Main camera for the scene.")]
	public Camera orbiterCamera;
	[Tooltip("Tutorial object that contains UI used for demonstrating user interactions with the App.")]
	public UITutorialManager tutorialManager;
	[Tooltip("Center media UI element that shows step-related media.")]
	public MediaSlideshow mediaSlideshow;
	// If enabled, all animations will take four times their usual value to complete.
	private bool slowSpeed = false;
	// If enabled, the next step of the assembly is automatically started again after the current one is completed.
	private bool autoPlay = false;
	// If enabled, the camera will focus on the point of interest of the step's animation when a new step is displayed.
	private bool autoFocus = false;
	[Tooltip("Used to speed up or slow down the overall animation speed.")]
	public float animationSpeed;
	[Tooltip("Fraction showing the current step over the total number of steps in the assembly.")]
	public TextMeshProUGUI stepsCounter;
	[Tooltip("Displays the title of the current step.")]
	public TextMeshProUGUI stepTitle;
	[Tooltip("Large text displayed in the center of the screen when the animation of the current step is over.")]
	public TextMeshProUGUI centralMessage;
	[Tooltip("Spinner shown while the assembly is being loaded.")]
	public GameObject loaderSpinner;
	[Tooltip("Allows the user to easily advance or return to any specific step.")]
	public Slider stepsSlider;
	// Enum that represents the current status of the assembly.
	enum Status
	{
		/// <summary>
		/// The initial status, kept until Setup has completed.
		/// </summary>
		INITIALIZING,
		// The assembly is ready to show the next or previous step.
		READY,
		// The assembly is showing the animations of the current step.
		ANIMATING
	}
	private int totalNumSteps = 0;
	// Tracks of the current step number.
	private int stepNo = 0;
	// Ordinal of the first and last steps of the assembly to be considered. 
	// Normally these are 0 and maximum number of steps, but the user can override these values
	// to quickly focus on specific number of steps in the assembly.
	private int firstStep = 0;
	private int lastStep;
	// Current status of the assembly.
	private Status status = Status.INITIALIZING;
	// Status of the assembly at last check.
	private Status prevStatus;

	private bool initialized = false;

	private Map map;
	// Dictionary that maps step names to Step objects.
	private Dictionary<string, Step> steps;
	// Dictionary that maps step numbers to step names.
	private Dictionary<int, string> stepNames;
	// Media to be displayed by any of the MediaSlideshow components attached to this script's GameObject.
	private Dictionary<string, List<Texture2D>> media;
	// Sprite objects used to change UI elements representing the buttons to indicate their availability.
	public Sprite enabledButtonIcon;
	public Sprite disabledButtonIcon;

	public Image nextButtonImage;
	public Image previousButtonImage;
	public GameObject nextButtonLight;
	public GameObject previousButtonLight;
	public Button nextButton;
	public Button previousButton;
	// Pointers are used should a user be unable to just click on a button and instead needs to be playfully teased into pressing it with the mouse pointer.
	public MouseHoverPointer nextButtonPointer;
	public MouseHoverPointer previousButtonPointer;

	public MultipartComponentSelection componentSelector;
	public InspectorTable inspectorTable;

	public ErrorsPanel errorsPanel;

	// UI element for displaying an outline of the ODIN robot.
	public GameObject robotOutlineImage;

	// UI elements that are visible when their respective types of instructions are indicated in the map's instructions.
	public ButtonSideCollapse infoCollapse;
	public ButtonSideCollapse warningCollapse;
	public ButtonSideCollapse dangerCollapse;
	// Indicates the requested to advance to the next step according to the input value of autoPlay.
	private bool requestedNextStep = false;

	readonly bool _useTestSteps = false;

	void Start()
	{
		ui.SetActive(true);
		// Position and orient the camera.
		cameraFocalPoint.SetPositionAndRotation(
			assemblyData.initialCameraFocalPointPosition,
			Quaternion.Euler(assemblyData.initialCameraFocalPointRotation)
		);
		// Set the outline image for ODIN.
		robotOutlineImage.GetComponent<Image>().sprite = Sprite.Create(
			assemblyData.robotOutline,
			new Rect(0, 0, assemblyData.robotOutline.width, assemblyData.robotOutline.height),
			new Vector2(0.5f, 0.5f)
		);
	}

	void CreateTestSteps()
	{
		GameObject bottomPlate = GameObject.Find("/origin/t/r/DBR/4054-00_Bottom_Plate v36:1");

		steps = new Dictionary<string, Step>()
		{
			{ "__init__", new Step("__init__")},
			{ "step_bottom_plate", new Step("step_bottom_plate", new List<AnimationGroup>{
				new AnimationGroup(new List<ComponentAnimation>{
						new ComponentAnimation("bottom_plate", new List<GameObjectAnimation>{
							new GameObjectAnimation(bottomPlate, new Offset(new Vector3(-0.01f, 0f, 0.1f)), new Offset(new Vector3(-0.01f, 0f, 0f))),
						}),
					}),
				new AnimationGroup(new List<ComponentAnimation>{
					new ComponentAnimation("bottom_plate", new List<GameObjectAnimation>{
						new GameObjectAnimation(bottomPlate, new Offset(new Vector3(-0.01f, 0f, 0f))),
					}),
				}),
			})},
		};

		stepNames = new Dictionary<int, string>(){
			{0, "__init__"},
			{1, "step_bottom_plate"},
		};
		totalNumSteps = stepNames.Count;
		lastStep = stepNames.Count;
	}

	public void SetAnimationSpeed(bool slow)
	{
		slowSpeed = slow;
	}

	public void SetAutoPlay(bool value)
	{
		autoPlay = value;
	}

	public void SetAutoFocus(bool value)
	{
		autoFocus = value;
	}
	// Shortcut to replay the previous step.
	public void ReplayStep()
	{
		if (status == Status.ANIMATING)
		{
			return;
		}
		if (this.stepNo == firstStep)
		{
			return;
		}
		// Going back and then forward re-displays the previous step and restarts the current
		// step's animation. The checks above stop this during an animation or at the first step.
		this.PreviousStep();
		this.NextStep();
	}
	// Setup the data for the current assembly.
	void Setup()
	{
		map = App.Settings.map;
		totalNumSteps = map.AssemblySteps.Count;
		firstStep = 0;
		// Step 0 is the initialization step, so the highest step number equals the number of
		// configured steps.
		lastStep = totalNumSteps;

		showTutorial = AssemblyApplicationData.config.showTutorial;
		if (!showTutorial)
		{
			tutorialManager.TurnOff();
		}
		else
		{
			tutorialManager.TurnOn();
		}

		KB.origin = origin;
		KB.knownComponents = new Dictionary<string, HWComponent>();
		KB.partToComponent = new Dictionary<int, HWComponent>();
		KB.partToMeshes = new Dictionary<int, GameObject[]>();

		var robotPath = assemblyData.robot.GetPath();
		// Store meshes for each assembly component.
		foreach (var compEntry in map.AssemblyComponents)
		{
			var parts = new List<GameObject>();
			int partIndex = -1;
			foreach (var partPath in compEntry.Value.Parts)
			{
				partIndex += 1;
				// Leading slashes are removed from the configured path to avoid a double separator
				// after the robot path.
				var part = GameObject.Find(robotPath + "/" + partPath.TrimStart('/'));

				// A missing part is skipped, and the component is still registered with the parts
				// that were found.
				if (part == null)
				{
					AppConsole.LogWarning($"Component '{compEntry.Key}' part #{partIndex} not found in"
						+ " the scene.");
					continue;
				}
				parts.Add(part);
			}
			var comp = new HWComponent
			{
				Name = compEntry.Key,
				CenterPivot = compEntry.Value.CenterPivot,
				Objects = parts.ToArray(),
			};

			var renderableComponents = new List<GameObject>();
			foreach (var part in parts)
			{
				// Store meshes for future reference and access, both the top-level object
				// and all recursive descendants.

				// Associate the top-level object to the component.
				KB.partToComponent[part.GetInstanceID()] = comp;

				if (part.HasComponent<MeshRenderer>())
				{
					renderableComponents.Add(part);
				}

				foreach (var child in part.GetChildrenRecursively())
				{
					// Then each child recursively.
					KB.partToComponent[child.GetInstanceID()] = comp;
					if (child.HasComponent<MeshRenderer>())
					{
						renderableComponents.Add(child);
					}
				}
			}

			var meshes = renderableComponents.ToArray();
			// Associate each object in a component to its meshes.
			foreach (var obj in renderableComponents)
			{
				// Every renderable object of a component maps to the same array of all the
				// component's meshes, so any one of them leads to the whole component.
				KB.partToMeshes[obj.GetInstanceID()] = meshes;
			}

			KB.knownComponents.Add(compEntry.Key, comp);
		}

		var compProcessed = new HashSet<string>();
		// Set center pivots on assembly components as required, and add collider components to all
		// components that have mesh renderers.
		foreach (var comp in KB.knownComponents.Values)
		{
			foreach (var obj in comp.Objects)
			{
				// Objects are keyed by path, so an object shared by several components or reached
				// as a child receives only one MeshCollider.
				if (compProcessed.Contains(obj.GetPath()))
				{
					// Don't process an object more than once.
					continue;
				}
				// retrieve child objects.
				List<GameObject> objRenderableChildren;
				try {
					objRenderableChildren = obj.GetChildrenWithComponentRecursively<MeshRenderer>();
				} catch (NullReferenceException) { 
					AppConsole.LogWarning($"Found null object in component '{comp.Name}'.");
					continue;
				}

				// Center pivot if requested.
				if (comp.CenterPivot)
				{
					// Moving this transform would also move its renderable children, so the pivot
					// is left unchanged.
					if (objRenderableChildren.Count > 0)
					{
						// Cannot transform object if it has renderable children.
						AppConsole.LogError($"Center pivot requested for component '{comp.Name}'"
							+ " but it has children.");
						continue;
					}

					if (!obj.TryGetComponent(out MeshFilter meshFilter))
					{
						AppConsole.LogError($"Center pivot requested for component '{comp.Name}'"
							+ " but no meshes were found.");
						continue;
					}

					// Reading MeshFilter.mesh gives this object its own mesh instance, so other
					// objects sharing the mesh asset are not changed.
					var mesh = meshFilter.mesh;
					var localScale = obj.transform.localScale.Copy();

					// The vertices are shifted so the bounds center becomes the local origin. The
					// transform is then moved by the same offset, scaled and rotated into the
					// parent's space, so the world placement is unchanged. For example, a center
					// of (1,0,0) with scale 2 and no rotation moves localPosition by (2,0,0).
					var center = mesh.bounds.center;
					var newVertices = mesh.vertices;
					for (var i = 0; i < newVertices.Length; ++i)
					{
						newVertices[i] -= center;
					}
					center.Scale(localScale);

					obj.transform.localPosition += obj.transform.localRotation * center;
					mesh.vertices = newVertices;
					obj.transform.localScale = localScale;
					// Force recalculation of mesh bounds.
					mesh.RecalculateBounds();
				}

				if (obj.HasComponent<MeshRenderer>())
				{
					// Add collider to top object if it has a renderer.
					obj.AddComponent<MeshCollider>();
				}
				compProcessed.Add(obj.GetPath());
				// Add collider to all renderable child objects.
				foreach (var child in objRenderableChildren)
				{
					if (!compProcessed.Contains(child.GetPath()))
					{
						child.AddComponent<MeshCollider>();
						compProcessed.Add(child.GetPath());
					}
				}
			}
		}

		origin.SetTagRecursively("Selectable");

		if (!this._useTestSteps)
		{
			// Create steps out of configuration data.
			steps = new Dictionary<string, Step>(totalNumSteps + 1);
			stepNames = new Dictionary<int, string>(totalNumSteps + 1);
			// Create an initialization step and store it under step #0.
			steps.Add("__init__", new Step("__init__"));
			stepNames.Add(0, "__init__");

			foreach (var step in map.AssemblySteps.Keys)
			{
				var s = new Step(step);
				// Because Count grows with each addition, configured steps are numbered 1..N after
				// the initialization step. For example, three configured steps give keys 0 to 3,
				// with totalNumSteps = 3 and lastStep = 3.
				stepNames.Add(stepNames.Count, step);
				steps.Add(step, s);

				// Attach media and instructions when present.
				map.AssemblyMedia.TryGetValue(step, out s._media);
				map.AssemblyInstructions.TryGetValue(step, out s._instructions);

				// Animations should not just be attached to configured steps; they need to be
				// computed. The animations can only be computed once all components have been defined.
				map.AssemblyAnimations.TryGetValue(step, out s._animations);

				map.AssemblyCameraPoses.TryGetValue(step, out s._cameraPose);

				// Once step data has been attached, do the animation bookkeeping.
				s.ComputeAssemblyData(assemblyData);
			}
		}
		else
		{
			this.CreateTestSteps();
		}

		// Report components with missing objects.
		foreach (var comp in KB.knownComponents.Values)
		{
			foreach (var part in comp.Objects)
			{
				if (part == null)
				{
					AppConsole.LogWarning($"No objects declared for component '{comp.Name}'.");
					continue;
				}
			}
		}

		// get all media
		media = new Dictionary<string, List<Texture2D>>();
		if (!this._useTestSteps)
		{
			foreach (KeyValuePair<string, Step> entry in steps)
			{
				media[entry.Key] = new List<Texture2D>();
				// Every step gets a list, even an empty one, so the per-step media lookup has an
				// entry for each step.
				if (entry.Value._media == null) { continue; }
				foreach (var pngPath in entry.Value._media.Images)
				{
					var bytes = App.Settings.map.ReadAsset(pngPath);
					// The 1x1 size is only a placeholder; LoadImage resizes the texture to match
					// the image.
					var tex = new Texture2D(1, 1);
					tex.LoadImage(bytes);
					media[entry.Key].Add(tex);
				}
			}
		}

		componentSelector.onComponentSelection.Add(ComponentSelected);

		nextButton.interactable = true;
		previousButton.interactable = true;
		stepsSlider.interactable = true;

		// Read provided step range.
		// Handle lower bound.
		if (AssemblyApplicationData.config.startStep < 0
			|| AssemblyApplicationData.config.startStep >= totalNumSteps)
		{
			AppConsole.LogError("An invalid start step number was provided: "
				+ $"{AssemblyApplicationData.config.startStep}. Must be "
				+ $"between 0 and {totalNumSteps - 1}.");
			// When the start step is invalid, firstStep also stays at 0.
			stepNo = 0;
		}
		else
		{
			stepNo = AssemblyApplicationData.config.startStep;
			firstStep = AssemblyApplicationData.config.startStep;
		}
		// Handle upper bound.
		if (AssemblyApplicationData.config.stopStep < -1
			|| AssemblyApplicationData.config.stopStep >= totalNumSteps)
		{
			AppConsole.LogError("An invalid final step number was provided: "
				+ $"{AssemblyApplicationData.config.stopStep}. Must be between"
				+ $" 0 and {totalNumSteps - 1}.");
		}
		else if (AssemblyApplicationData.config.stopStep == -1)
		{
			// A stop step of -1 means running up to the last configured step. An invalid stop step
			// also leaves lastStep at totalNumSteps, as set earlier in Setup.
			lastStep = totalNumSteps;
		}
		else
		{
			lastStep = AssemblyApplicationData.config.stopStep;
		}
		this.ResetToStep(stepNo);

		stepsSlider.maxValue = totalNumSteps;
		// Set the sliders value to be equal to the initial number of steps in the assembly.
		// This way, the slider position indicated the number of the starting step.
		stepsSlider.value = this.stepNo;

		// Update overall status of the app.
		status = Status.READY;
		prevStatus = Status.READY;

		// Read log messages.
		var logMessages = AppConsole.GetLogs(new string[] { "warning", "error", "critical" });
		// When errors are present, the errors panel replaces the tutorial.
		if (logMessages.Count > 0)
		{
			// Populate Errors Panel with all log messages.
			errorsPanel.Populate(logMessages);
			errorsPanel.Show();
			// Hide tutorial on top of any errors.
			tutorialManager.TurnOff();
		}

		// Hide loader spinner
		loaderSpinner.SetActive(false);

		// Setup is considered complete.
		initialized = true;
	}

	// Show the next step.
	public void NextStep()
	{
		if (stepNo == lastStep)
		{
			return;
		}

		// The scene is reset to the end state of the current step before the increment. This hides
		// the parts introduced by the new step until its animation shows them.
		this.ResetToStep(stepNo);

		this.stepNo++;
		// The status changes only from READY. Update starts the step's animation on the next
		// frame, when it sees ANIMATING while prevStatus is still READY.
		if (this.status == Status.READY)
		{
			this.status = Status.ANIMATING;
		}

		UpdateMediaSlideshow();
		UpdateInstructions();

		this.centralMessage.gameObject.SetActive(false);
	}
	// Go back to the previous step.
	public void PreviousStep()
	{
		if (this.stepNo == firstStep)
		{
			return;
		}

		// Going back snaps the scene to the earlier step without animating.
		this.stepNo--;
		this.ResetToStep(stepNo);

		UpdateMediaSlideshow();
		UpdateInstructions();

		// Set slider so that user knows what step they are on.
		this.stepsSlider.value = this.stepNo;
	}

	public void SetStep()
	{
		var newStep = (int) this.stepsSlider.value;

		// Values outside the allowed range are ignored here, and SliderMouseUp moves the slider
		// back.
		if (newStep < firstStep || newStep > lastStep)
		{
			// Do not overlap step range restricted by options provided by user.
			return;
		}
		if (this.stepNo == newStep)
		{
			// Step is already displayed.
			return;
		}
		this.stepNo = newStep;
		this.ResetToStep(stepNo);

		UpdateMediaSlideshow();
		UpdateInstructions();
	}

	public void SliderMouseUp()
	{
		var newStep = (int) this.stepsSlider.value;
		// A slider released outside the allowed range snaps back to the current step.
		if (newStep < firstStep || newStep > lastStep)
		{
			// Do not overlap step range restricted by options provided by user.
			this.stepsSlider.value = this.stepNo;
		}
	}

	// Update the media slideshow to contain all media relevant to the current step.
	public void UpdateMediaSlideshow()
	{
		mediaSlideshow.PopulateContent(media[stepNames[stepNo]]);
	}
	// Update instructions panels with the current step's instructions.
	public void UpdateInstructions()
	{
		AssemblyInstructionsEntity instructions;
		map.AssemblyInstructions.TryGetValue(stepNames[stepNo], out instructions);

		if (instructions == null)
		{
			infoCollapse.Hide();
			warningCollapse.Hide();
			dangerCollapse.Hide();
		}
		else
		{
			if (instructions.Infos != null)
			{
				infoCollapse.PopulateData(
					instructions.Infos.Select(i => i.text).ToList()
				);
				infoCollapse.Show();
			}
			else
			{
				infoCollapse.Hide();
			}
			if (instructions.Warnings != null)
			{
				warningCollapse.PopulateData(
					instructions.Warnings.Select(i => i.text).ToList()
				);
				warningCollapse.Show();
			}
			else
			{
				warningCollapse.Hide();
			}
			if (instructions.Dangers != null)
			{
				dangerCollapse.PopulateData(
					instructions.Dangers.Select(i => i.text).ToList()
				);
				dangerCollapse.Show();
			}
			else
			{
				dangerCollapse.Hide();
			}
		}

		// Set text to step title.
		map.AssemblySteps.TryGetValue(stepNames[stepNo], out var assemblyStep);
		if (assemblyStep != null && !String.IsNullOrEmpty(assemblyStep.Title))
		{
			stepTitle.text = assemblyStep.Title;
		}
		else
		{
			stepTitle.text = "";
		}
	}

	// Show inspector table for the given component.
	void ComponentSelected(HWComponent component)
	{
		if (component == null)
		{
			inspectorTable.ClearTable();
			return;
		}
		var props = new Dictionary<string, string>()
		{
			{"ID", component.Name},
		};
		props.Update(component.GetProperties());
		inspectorTable.PopulateTable(props);
	}

	// Update is called once per frame.
	void Update()
	{
		// Setup runs once, on the first frame where the app reports READY.
		if (App.status == App.AppStatus.READY && !initialized)
		{
			this.Setup();
		}

		if (!initialized)
		{
			// Do nothing until setup is complete.
			return;
		}

		// While any warning, error or critical log exists, the step counter, button states and
		// animations are not updated.
		if (AppConsole.HasLogs(new string[] { "warning", "error", "critical" }))
		{
			return;
		}

		if (!tutorialManager.IsDone())
		{
			return;
		}

		// Hide instructions if user still has them up.
		tutorialManager.TurnOff();

		// Update step counter.
		stepsCounter.text = $"Step {stepNo} / {lastStep}";

		// Buttons and the slider are toggled only when the status changes, not every frame.
		if (status != prevStatus)
		{
			stepsSlider.value = this.stepNo;

			if (status == Status.ANIMATING)
			{
				// Disable buttons.
				nextButtonLight.SetActive(false);
				previousButtonLight.SetActive(false);
				nextButtonPointer.active = false;
				previousButtonPointer.active = false;
				nextButton.interactable = false;
				previousButton.interactable = false;
				stepsSlider.interactable = false;
			}
			else
			{
				// Enable buttons.
				nextButtonLight.SetActive(true);
				previousButtonLight.SetActive(true);
				nextButtonPointer.active = true;
				previousButtonPointer.active = true;
				nextButton.interactable = true;
				previousButton.interactable = true;
				stepsSlider.interactable = true;
			}
		}

		// Show step title in the center at the beginning of the animation.
		if (status == Status.READY && stepNo == 0 && tutorialManager.IsDone())
		{
			centralMessage.text = "Press on the right arrow to start the assembly";
			centralMessage.gameObject.SetActive(true);
		}

		// Execute animations if status just changed to animated.
		if (status == Status.ANIMATING && prevStatus == Status.READY)
		{
			var step = stepNames[stepNo];
			var stepObj = steps[step];

			// With slow speed enabled, an animationSpeed of 2 becomes 0.5.
			var speed = this.animationSpeed * (this.slowSpeed ? 0.25f : 1f);

			IEnumerator animateCameraTransform = new EmptyEnumerator();
			IEnumerator animateCameraFieldOfView = new EmptyEnumerator();

			if (this.autoFocus)
			{
				var cameraSpeed = 5f;
				const float cameraTolerance = 0.001f;

				animateCameraTransform = cameraFocalPoint.Animate(
					stepObj.cameraPosition,
					Quaternion.Euler(stepObj.DefinesCameraOrientation() ? stepObj.cameraRotation : assemblyData.initialCameraFocalPointRotation),
					cameraFocalPoint.localScale,
					cameraSpeed,
					cameraTolerance
				);

				// A field of view of zero or less means the step does not define one, so the
				// initial value is used.
				var cameraFoV = stepObj.cameraFov > 0 ? stepObj.cameraFov : assemblyData.initialCameraFieldOfView;
				const float fovSpeed = 5f;
				const float fovTolerance = 0.001f;

				animateCameraFieldOfView = AsyncUtils.UntilDone(() =>
				{
					// Each frame closes a fraction of the remaining gap. At 60 fps that is 5/60,
					// about 8%. The approach stops once it is within 0.001 of the target.
					orbiterCamera.fieldOfView = Mathf.Lerp(orbiterCamera.fieldOfView, cameraFoV, Time.deltaTime * fovSpeed);
					return Mathf.Abs(orbiterCamera.fieldOfView - cameraFoV) < fovTolerance;
				});
			}
			// Execute animations returned
			Action after = () =>
			{
				// Authorize next step once animation is terminated.
				status = Status.READY;

				// Auto-play stops after the last allowed step.
				if (this.autoPlay && this.stepNo < lastStep)
				{
					this.requestedNextStep = true;
				}
			};
			// Traverse groups backwards.
			for (int i = stepObj.groups.Count - 1; i >= 0; --i)
			{
				var group = stepObj.groups[i];
				// Store all the animations required for the current group. Set them to execute at the same time.
				var tasks = new List<IEnumerator>();

				foreach (var comp in group.components)
				{
					foreach (var obj in comp.objects)
					{
						IEnumerator transformCoroutine;
						if (comp.relativeTo == null)
						{
							// Set like this for parts brought in from an external STEP file.
							obj.part.transform.position = obj.StartPosition();
							obj.part.transform.rotation = obj.StartRotation();
							obj.part.transform.localScale = obj.StartLocalScale();

							transformCoroutine = obj.part.transform.Animate(
								obj.EndPosition(),
								obj.EndRotation(),
								obj.EndLocalScale(),
								speed
							);
						}
						else if (comp.relativeTo == "parent")
						{
							// Set like this for parts that are children of the relative frame.
							obj.part.transform.SetLocalPositionAndRotation(
								obj.StartLocalPosition(),
								obj.StartLocalRotation()
							);
							obj.part.transform.localScale = obj.StartLocalScale();

							transformCoroutine = obj.part.transform.AnimateLocal(
								obj.EndLocalPosition(),
								obj.EndLocalRotation(),
								obj.EndLocalScale(),
								speed
							);
						}
						else
						{
							AppConsole.LogError("Unsupported relativeTo value of"
								+ $" '{comp.relativeTo}' in animation data."
							);
							continue;
						}

						// The object is shown only at the end of the frame, just before its
						// transform animation starts, so parts of later groups stay hidden until
						// their group begins.
						IEnumerator showObject = this.Async(
							() => SetVisibility(obj.part, true)
						);
						tasks.Add(this.Chain(
							showObject,
							transformCoroutine
						));
					}
				}

				// The current value of `after` is captured in the iterator's state when this call
				// is made, so reassigning `after` below does not change which continuation this
				// group runs.
				IEnumerator compoundTask = this.ExecuteTogether(tasks, after);
				// Once animation is done, authorize advancing to next step.
				Action nextStep = () =>
				{
					this.StartCoroutine(compoundTask);
				};
				// Set nextStep as the new after for the previous executable.
				after = nextStep;
			}
			// When using `SetPositionAndRotation` the following line must occur after the loop above.
			IEnumerator cameraTransformation = ExecuteTogether(animateCameraTransform, animateCameraFieldOfView, after);
			// Execute the first after.
			this.StartCoroutine(cameraTransformation);
		}

		// Update state of app.
		prevStatus = status;

		// The advance is deferred to Update and runs after prevStatus has been set to READY.
		// Calling NextStep directly from the completion callback would switch READY back to
		// ANIMATING before Update saw READY, so the new animation would never be started.
		if (this.requestedNextStep)
		{
			this.requestedNextStep = false;
			this.NextStep();
		}
	}

	// Reset the state of the scene to what it should be at the specified step.
	void ResetToStep(int step)
	{
		// Restrict step range based on initial and final steps.
		step = Math.Max(0, Math.Min(step, lastStep));

		// Hide all parts in the ODIN robot, including the robot group itself.
		foreach (var obj in assemblyData.robot.GetChildrenRecursively())
		{
			obj.SetActive(false);
		}

		// Go back to having all the animated objects to their last recorded location.
		var objectsSeen = new HashSet<int>();
		// Objects from steps 0 through `step` are made visible at their end poses. Objects
		// animated again in a later step end up at the pose of the latest one.
		for (int i = 0; i <= step; ++i)
		{
			var stepkey = stepNames[i];
			foreach (var group in steps[stepkey].groups)
			{
				foreach (var comp in group.components)
				{
					foreach (var obj in comp.objects)
					{
						// Only place components that were present in the prior step.
						SetVisibility(obj.part, true);
						if (comp.relativeTo == "parent")
						{
							obj.part.transform.SetLocalPositionAndRotation(
								obj.EndLocalPosition(),
								obj.EndLocalRotation()
							);
						}
						else
						{
							obj.part.transform.SetPositionAndRotation(
								obj.EndPosition(),
								obj.EndRotation()
							);
						}
						obj.part.transform.localScale = obj.EndLocalScale();
						objectsSeen.Add(obj.part.GetInstanceID());
					}
				}
			}
		}

		// Place objects in their final place for steps after the provided step.
		for (int i = step + 1; i < lastStep; ++i)
		{
			var stepkey = stepNames[i];
			foreach (var group in steps[stepkey].groups)
			{
				foreach (var comp in group.components)
				{
					foreach (var obj in comp.objects)
					{
						// Objects already placed by an earlier step keep that placement. The rest
						// stay hidden, because all robot parts were deactivated above.
						if (objectsSeen.Contains(obj.part.GetInstanceID())) {
							continue;
						}
						// Only place components that were present in the prior step.
						if (comp.relativeTo == "parent")
						{
							obj.part.transform.SetLocalPositionAndRotation(
								obj.EndLocalPosition(),
								obj.EndLocalRotation()
							);
						}
						obj.part.transform.localScale = obj.EndLocalScale();
					}
				}
			}
		}

		// The central message is visible only at step 0, the empty initialization step.
		this.centralMessage.gameObject.SetActive(step == 0);
	}

	// Set whether or not an object with all its children and ancestors is visible.
	void SetVisibility(GameObject obj, bool visible)
	{
		obj.SetActive(visible);
		foreach (var child in obj.GetChildrenRecursively())
		{
			child.SetActive(visible);
		}
		// Ancestors are activated too, because an active object under an inactive parent still
		// does not render.
		foreach (var ancestor in obj.GetAncestorsToRoot())
		{
			ancestor.SetActive(visible);
		}
	}

	IEnumerator ExecuteTogether(IEnumerator task1, IEnumerator task2, Action after = null)
	{
		var tasks = new List<IEnumerator>() { task1, task2 };
		return ExecuteTogether(tasks, after);
	}

	// Run the specified tasks concurrently.
	IEnumerator ExecuteTogether(List<IEnumerator> tasks, Action after = null)
	{
		// Start animations of the same group, execute optional callback once they finish.
		var waits = new List<Coroutine>();
		// All tasks are started before any is awaited, so they run in parallel, and the loop below
		// finishes when the slowest one does. With an empty list, `after` runs on the first
		// iteration.
		foreach (var task in tasks)
		{
			waits.Add(this.StartCoroutine(task));
		}
		foreach (var wait in waits)
		{
			yield return wait;
		}
		after?.Invoke();
	}

	IEnumerator Async(Action task)
	{
		// The action runs at the end of the current frame, not immediately.
		yield return new WaitForEndOfFrame();
		task();
	}

	IEnumerator Chain(IEnumerator task1, IEnumerator task2, Action after = null)
	{
		var tasks = new List<IEnumerator>() { task1, task2 };
		return Chain(tasks, after);
	}

	IEnumerator Chain(List<IEnumerator> tasks, Action after = null)
	{
		// Start animations one after the other, execute optional callback once they finish.
		foreach (var task in tasks)
		{
			// Each task starts only after the previous one has completed.
			yield return this.StartCoroutine(task);
		}
		after?.Invoke();
	}
}
