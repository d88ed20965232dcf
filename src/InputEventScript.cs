/*
 * Connects input actions from the tagged GameController's PlayerInput to target objects,
 * forwarding each triggered action as a SendMessage call. Binding is lazy: Update keeps trying
 * until playerInput is set, subscribing only the handlers whose target is assigned. OnDisable,
 * which OnDestroy also calls, unsubscribes the same set and clears playerInput. The next Update
 * after re-enabling then binds again.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// The Input Event Script (on the GameController Game Object) handles the key binding and callback.

public class InputEventScript : MonoBehaviour
{
    private GameControllerScript gcs;
    /// <summary>
    /// Non-null means the handlers are subscribed, so it doubles as the bound flag.
    /// </summary>
    private PlayerInput playerInput;

    /// <summary>
    /// Targets. An unassigned target leaves its action unbound, and a target that is inactive in
    /// the hierarchy receives nothing.
    /// </summary>
    public GameObject onSubmit;
    public GameObject onCancel;
    public GameObject onTab;
    public GameObject onStep;
    public GameObject onPoint;
    public GameObject onLeft;
    public GameObject onRight;

    private void Update()
    {
        OnUpdate();
    }

    private void OnUpdate()
    {
        // The lookup and subscription run once; after that, each frame returns here.
        if(playerInput != null)
        {
            return;
        }

        // fetch vars
        gcs = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameControllerScript>();
        playerInput = gcs.playerInput;

        // bind controls
        if (onSubmit)
        {
            // Each action name must exist in the PlayerInput's actions.
            playerInput.actions["Submit"].performed += SubmitEvent;
        }
        if (onCancel)
        {
            playerInput.actions["Cancel"].performed += CancelEvent;
        }
        if (onTab)
        {
            playerInput.actions["Tab"].performed += TabEvent;
        }
        if (onStep)
        {
            playerInput.actions["Step"].performed += StepEvent;
        }
        if (onPoint)
        {
            // Point forwards started, performed and canceled, so the target sees when the input
            // begins and ends as well as its updates.
            playerInput.actions["Point"].started += PointEvent;
            playerInput.actions["Point"].performed += PointEvent;
            playerInput.actions["Point"].canceled += PointEvent;
        }
        if (onLeft)
        {
            playerInput.actions["Left"].performed += LeftEvent;
        }
        if (onRight)
        {
            playerInput.actions["Right"].performed += RightEvent;
        }
    }
    private void OnDestroy()
    {
        OnDisable();
    }

    private void OnDisable()
    {
        // Prevents unsubscribing twice when OnDestroy follows OnDisable.
        if (playerInput == null)
        {
            return;
        }

        // unbind controls
        if (onSubmit)
        {
            playerInput.actions["Submit"].performed -= SubmitEvent;
        }
        if (onCancel)
        {
            playerInput.actions["Cancel"].performed -= CancelEvent;
        }
        if (onTab)
        {
            playerInput.actions["Tab"].performed -= TabEvent;
        }
        if (onStep)
        {
            playerInput.actions["Step"].performed -= StepEvent;
        }
        if (onPoint)
        {
            playerInput.actions["Point"].started -= PointEvent;
            playerInput.actions["Point"].performed -= PointEvent;
            playerInput.actions["Point"].canceled -= PointEvent;
        }
        if (onLeft)
        {
            playerInput.actions["Left"].performed -= LeftEvent;
        }
        if (onRight)
        {
            playerInput.actions["Right"].performed -= RightEvent;
        }

        // drop reference so it re-initializes a new reference on re-enable
        playerInput = null;
    }

    public void SubmitEvent(InputAction.CallbackContext ctx)
    {
        if (onSubmit && onSubmit.activeInHierarchy)
        {
            // By default SendMessage requires a matching method on the target and logs an error if
            // none exists.
            onSubmit.SendMessage("OnSubmitEvent");
        }
    }
    public void CancelEvent(InputAction.CallbackContext ctx)
    {
        if (onCancel && onCancel.activeInHierarchy)
        {
            onCancel.SendMessage("OnCancelEvent");
        }
    }
    public void TabEvent(InputAction.CallbackContext ctx)
    {
        if (onTab && onTab.activeInHierarchy)
        {
            onTab.SendMessage("OnTabEvent");
        }
    }
    public void StepEvent(InputAction.CallbackContext ctx)
    {
        if (onStep && onStep.activeInHierarchy)
        {
            onStep.SendMessage("OnStepEvent");
        }
    }
    public void PointEvent(InputAction.CallbackContext ctx)
    {
        if (onPoint && onPoint.activeInHierarchy)
        {
            // Point is the only handler that passes the callback context on.
            onPoint.SendMessage("OnPointEvent", ctx);
        }
    }
    public void LeftEvent(InputAction.CallbackContext ctx)
    {
        if (onLeft && onLeft.activeInHierarchy)
        {
            onLeft.SendMessage("OnLeftEvent");
        }
    }
    public void RightEvent(InputAction.CallbackContext ctx)
    {
        if (onRight && onRight.activeInHierarchy)
        {
            onRight.SendMessage("OnRightEvent");
        }
    }
}
