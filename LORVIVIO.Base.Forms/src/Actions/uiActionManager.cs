/*
 * Routes keyboard and mouse input from a host control to registered toggle actions, and tracks a
 * single active primary toggle action. Add places actions in one command list or one of two toggle
 * lists and subscribes to their events; Remove undoes this. Each input handler forwards the event
 * to the active primary action and to every secondary action. Shortcut keys, mouse-down results
 * and toggled notifications change which primary action is active. ActivatePrimaryToggleAction
 * flips the Toggled flags of the old and new action with the manager's own handler detached, so
 * the switch does not re-enter OnToggleActionToggled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LORVIVIO.Base.Command;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.Actions
{
    public class uiActionManager
    {
        #region Properties
        
        private List<uiCommandAction> m_CommandActions;
        public List<uiCommandAction> CommandActions
        {
            get { return m_CommandActions; }
            private set { m_CommandActions = value; }
        }

        private List<uiToggleAction> m_PrimaryToggleActions;
        public List<uiToggleAction> PrimaryToggleActions
        {
            get { return m_PrimaryToggleActions; }
            private set { m_PrimaryToggleActions = value; }
        }

        private List<uiToggleAction> m_SecondaryToggleActions;
        public List<uiToggleAction> SecondaryToggleActions
        {
            get { return m_SecondaryToggleActions; }
            private set { m_SecondaryToggleActions = value; }
        }

        /// <summary>
        /// The primary action that currently receives forwarded input, or null when none does.
        /// ActivatePrimaryToggleAction sets it and also flips Toggled; the input handlers assign it
        /// directly and leave Toggled as it is.
        /// </summary>
        private uiToggleAction m_ActivePrimaryToggleAction;

        public uiToggleAction ActivePrimaryToggleAction
        {
            get { return m_ActivePrimaryToggleAction; }
            private set { m_ActivePrimaryToggleAction = value; }
        }

        private uiToggleAction m_DefaultPrimaryToggleAction;

        /// <summary>
        /// Fallback primary action. Assigning it activates it at once, and assigning null
        /// deactivates whatever is active. OnToggleActionToggled reactivates it whenever another
        /// action is switched off.
        /// </summary>
        public uiToggleAction DefaultPrimaryToggleAction
        {
            get { return m_DefaultPrimaryToggleAction; }
            set
            {
                m_DefaultPrimaryToggleAction = value;
                ActivatePrimaryToggleAction(m_DefaultPrimaryToggleAction);
            }
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// The command manager must be non-null, otherwise ArgumentNullException is thrown. All
        /// three lists start empty and nothing is active.
        /// </summary>
        public uiActionManager(cCommandManager cmdmgr)
        {
            if (null == cmdmgr)
                throw new ArgumentNullException("cmdmgr");

            CommandActions = new List<uiCommandAction>();
            PrimaryToggleActions = new List<uiToggleAction>();
            SecondaryToggleActions = new List<uiToggleAction>();
            ActivePrimaryToggleAction = null;
        }
        
        #endregion // Constructor(s)

        #region Event Controller Methods ~ Adding and Removing Actions

        /// <summary>
        /// There is no duplicate check: adding the same action twice stores it twice and attaches
        /// both handlers twice.
        /// </summary>
        public void Add(uiCommandAction act)
        {
            CommandActions.Add(act);

            act.CommandEvent += new EventHandler<cCommandEventArgs>(OnCommand);
            act.ExecutedEvent += new EventHandler<EventArgs>(OnCommandActionExecuted);
        }

        /// <summary>
        /// The list is chosen by type. A value outside the two enum members puts the action in
        /// neither list, yet Type is still assigned and both handlers are still attached.
        /// </summary>
        public void Add(uiToggleAction act, etToggleActionType type)
        {
            switch (type)
            {
            case (etToggleActionType.Primary) :
                PrimaryToggleActions.Add( act );
                break;
            case (etToggleActionType.Secondary) :
                SecondaryToggleActions.Add( act );
                break;
            }

            act.Type = type;
            act.CommandEvent += new EventHandler<cCommandEventArgs>(OnCommand);
            act.ToggledEvent += new EventHandler<EventArgs>(OnToggleActionToggled);
        }

        public void Remove(uiCommandAction act)
        {
            // Throws exActionException when the action was never added. The unsubscribes below
            // match the handlers attached in Add because delegates compare by target and method.
            if (!CommandActions.Contains(act))
                throw (new exActionException("Command action not found."));

            act.CommandEvent -= new EventHandler<cCommandEventArgs>(OnCommand);
            act.ExecutedEvent -= new EventHandler<EventArgs>(OnCommandActionExecuted);
            CommandActions.Remove(act);
        }

        public void Remove(uiToggleAction act)
        {
            // An action held in either toggle list can be removed; any other action makes this
            // throw exActionException.
            if (!PrimaryToggleActions.Contains(act) && !SecondaryToggleActions.Contains(act))
            throw (new exActionException("Toggle action not found."));

            act.CommandEvent -= new EventHandler<cCommandEventArgs>(OnCommand);
            act.ToggledEvent -= new EventHandler<EventArgs>(OnToggleActionToggled);

            // Clearing the default goes through its setter, which calls
            // ActivatePrimaryToggleAction(null) and so untoggles whichever action is currently
            // active, not only this one.
            if (act == DefaultPrimaryToggleAction)
                DefaultPrimaryToggleAction = null;
            // If the action is still the active reference, it is dropped without touching its
            // Toggled state.
            if (act == ActivePrimaryToggleAction)
                ActivePrimaryToggleAction = null;

            if (PrimaryToggleActions.Contains(act))
                PrimaryToggleActions.Remove(act);
            else
                SecondaryToggleActions.Remove( act );
        }

        #endregion // Event Controller Methods ~ Adding and Removing Actions

        #region My Controller Methods

        /// <summary>
        /// Change to the action specified
        /// </summary>
        /// <param name="action"></param>
        private void ActivatePrimaryToggleAction(uiToggleAction action)
        {
            // The handler is detached around Toggled = false so the untoggle does not reach
            // OnToggleActionToggled. Otherwise that handler would activate the default and
            // re-enter this method.
            if (null != ActivePrimaryToggleAction)
            {
                ActivePrimaryToggleAction.UpdateUIElements();
                ActivePrimaryToggleAction.ToggledEvent -= new EventHandler<EventArgs>(OnToggleActionToggled);
                ActivePrimaryToggleAction.Toggled = false;
                ActivePrimaryToggleAction.ToggledEvent += new EventHandler<EventArgs>(OnToggleActionToggled);
                ActivePrimaryToggleAction = null;
            }
            // A null argument stops here, leaving nothing active.
            ActivePrimaryToggleAction = action;
            if (null == ActivePrimaryToggleAction)
                return;
            // The same detach, set and reattach runs for the new action. Example: A is active and
            // the user clicks B. B's setter raises ToggledEvent, and OnToggleActionToggled calls
            // this with B. A is set false silently, B is set true again silently, and B becomes
            // active.
            ActivePrimaryToggleAction.ToggledEvent -= new EventHandler<EventArgs>(OnToggleActionToggled);
            ActivePrimaryToggleAction.Toggled = true;
            ActivePrimaryToggleAction.ToggledEvent += new EventHandler<EventArgs>(OnToggleActionToggled);
            ActivePrimaryToggleAction.UpdateUIElements();
        }

        /// <summary>
        /// The original sender is not passed on: every action receives the manager as sender.
        /// </summary>
        public void OnKeyDown(Object sender, KeyEventArgs e)
        {
            // Iterate through all of the actions and pass the event straight through
            // to any we have ticked.  Also check to see if the shortcut key for an action 
            // has triggered the key down event then activate it.
            foreach (uiToggleAction act in PrimaryToggleActions)
            { 
                // A primary action other than the active one becomes active when its shortcut
                // equals the full key data, key plus modifiers. The assignment bypasses
                // ActivatePrimaryToggleAction, so Toggled and the UI items stay unchanged. The
                // loop keeps going, so with two matching shortcuts the later one in the list wins.
                if (act != ActivePrimaryToggleAction)
                {
                    if (act.ShortcutKey == e.KeyData)
                    {
                        ActivePrimaryToggleAction = act;
                        Log.Log__Debug(String.Format("Activating Primary Toggle Action: {0}.", act.Text));
                    }
                }
            }
            // The active action, possibly just switched to, receives the key down first, then
            // every secondary action does.
            if (ActivePrimaryToggleAction != null)
                ActivePrimaryToggleAction.KeyDown(this, e);

            foreach (uiToggleAction act in SecondaryToggleActions)
                act.KeyDown(this, e);
        }

        public void OnKeyUp(Object sender, KeyEventArgs e)
        {
            // Iterate through all of the actions and pass the event straight through
            // to any we have ticked.  Also check to see if the shortcut key for an action 
            // has triggered the key up event and deactivate it.
            if (ActivePrimaryToggleAction != null)
            {
                // Releasing the active action's own shortcut drops it as active before forwarding,
                // so that action does not receive this key up.
                if (ActivePrimaryToggleAction.ShortcutKey == e.KeyData)
                {
                    Log.Log__Debug(String.Format("Deactivating Primary Toggle Action: {0}.", 
                        ActivePrimaryToggleAction.Text));
                    ActivePrimaryToggleAction = null;
                }
            }
            if (ActivePrimaryToggleAction != null)
                ActivePrimaryToggleAction.KeyUp(this, e);

            foreach (uiToggleAction act in SecondaryToggleActions)
                act.KeyUp(this, e);
        }

        #endregion // My Controller Methods

        #region Mouse Event Controller Methods

        /// <summary>
        /// Each primary action gets MouseDown with the original sender, in list order. The first
        /// one that reports Toggled afterwards becomes active directly, and the loop stops.
        /// Example: with [A, B, C], if B toggles itself in MouseDown, A and B receive the event, B
        /// becomes active and C is skipped. If none ends up toggled, the active action is
        /// unchanged.
        /// </summary>
        public void OnMouseDown(Object sender, MouseEventArgs e)
        {
            // Iterate through all of the actions and pass the event straight through
            // to any we have ticked and activate the first in a list.
            foreach (uiToggleAction act in PrimaryToggleActions)
            {
                act.MouseDown(sender, e);
                if (act.Toggled)
                {
                    ActivePrimaryToggleAction = act;
                    break;
                }
            }
            foreach (uiToggleAction act in SecondaryToggleActions)
                act.MouseDown(this, e);
        }

        public void OnMouseUp(object sender, MouseEventArgs e)
        {
            // The active action handles MouseUp first. If it cleared its own Toggled flag there,
            // it stops being the active action.
            if (ActivePrimaryToggleAction != null)
                ActivePrimaryToggleAction.MouseUp(this, e);

            if (ActivePrimaryToggleAction != null)
            {
                if (false == ActivePrimaryToggleAction.Toggled)
                    ActivePrimaryToggleAction = null;
            }

            // Iterate through all of the secondary actions and pass the event straight through.
            foreach (uiToggleAction act in SecondaryToggleActions)
                act.MouseUp(this, e);
        }

        /// <summary>
        /// Only the active primary action and the secondary actions receive moves; the other
        /// primary actions receive nothing.
        /// </summary>
        public void OnMouseMove(Object sender, MouseEventArgs e)
        {
            // Iterate through all of the actions and pass the event straight through
            // to any we have ticked.
            if (ActivePrimaryToggleAction != null)
                ActivePrimaryToggleAction.MouseMove(this, e);

            foreach (uiToggleAction act in SecondaryToggleActions)
                act.MouseMove(this, e);
        }

        public void OnMouseWheel(Object sender, MouseEventArgs e)
        {
            // Iterate through all of the actions and pass the event straight through
            // to any we have ticked.
            if (ActivePrimaryToggleAction != null)
                ActivePrimaryToggleAction.MouseWheel(this, e);

            foreach (uiToggleAction act in SecondaryToggleActions)
                act.MouseWheel(this, e);
        }

        #endregion // Mouse Event Controller Methods

        #region Action Event Controller Methods
        
        private void OnCommand(Object sender, cCommandEventArgs e)
        {
        }

        private void OnCommandActionExecuted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Activate the toggled primary action, or fall back to the default one.
        /// </summary>
        private void OnToggleActionToggled(object sender, EventArgs e)
        {
            uiToggleAction tact = (sender as uiToggleAction);
            // A toggle switched on changes the active action only when it is a registered primary
            // action. Secondary actions switching on change nothing here.
            if (tact.Toggled)
            {
                if (PrimaryToggleActions.Contains(tact))
                {
                    ActivatePrimaryToggleAction(tact);
                }
            }
            else
            {
                // This runs for any subscribed action that switches off, secondary ones included.
                // The default is activated unless the action that switched off is the default
                // itself; in that case nothing changes, and it can stay the active reference while
                // untoggled.
                if (null != DefaultPrimaryToggleAction)
                {
                    if (tact != DefaultPrimaryToggleAction)
                        ActivatePrimaryToggleAction(DefaultPrimaryToggleAction);
                }
            }
        }

        #endregion // Action Event Controller Methods
    }
}
