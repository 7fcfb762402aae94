using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.Events;
using CurrentModal = Jalbelio.Events.DebugChannel.CurrentModal;
using RegisterNode = Jalbelio.Events.StickyChannel.RegisterNode;
using ScreenType = Jalbelio.Navigation.Manager.ScreenType;

[DisallowMultipleComponent]
public class NodeTransitionsViewModel : LanmeLia
{
    enum NodeStatus
    {
        Attached,
        Detached
    }
    private Node topModal;
    NodeTransition currentRunningTransition; // as we allow only one running transition at a time, maintain the reference to the current here

    Dictionary<ScreenType, List<Node>>      modalsOrderOnScene = new Dictionary<ScreenType, List<Node>>();  // holds a ordered list of modals, outer key is screenType, inner list node
    Dictionary<string, Node>                nodeList           = new Dictionary<string, Node>();            // screen nodes by Screen name
    Dictionary<Node, NodeStatus>            nodeStatus         = new Dictionary<Node, NodeStatus>();        // consistency checks of node attach/detach

    NodeTransitionList                      database           = new NodeTransitionList();   // the list of possible transitions, must be filled and defined according to game flow

    Dictionary<Node, int>                   fromWaitingList    = new Dictionary<Node, int>(); // holds a list of "From" nodes waiting a "To" node, when doesnt have one, just animates out normally
    Dictionary<Node, int>                   toWaitingList      = new Dictionary<Node, int>(); // holds a list of "To" nodes waiting a "From" node, when doesnt have one, just animates in normally
    int                                     framesToWait       = 1;                         // how many frames to wait before forget about the node, if a transition is not found

    NodeTransitionList                      transitionQueue     = new NodeTransitionList(); // holds a list of transitions ready to run, one transition at a time will pass to currentRunningTransition when possible

    Buffer<string>                          lastAttachedModals  = new Buffer<string>(20);   // just a history for debug
    Buffer<string>                          lastDettachedModals = new Buffer<string>(20);   // just a history for debug

    private void Start()
    {
        base.Start();
        
        foreach (ScreenType s in Enum.GetValues(typeof(ScreenType)))
        {
            modalsOrderOnScene[s] = new List<Node>();
        }

        EventBus.Instance.AddListener<RegisterNode>(this, ev => RegisterNode(ev.screenName, ev.node));
        EventBus.Instance.AddListener<NavigationChannel.AutoOpen>(this, AtNodeAttach);      //AtNodeAttach is called when the node is attached, but the nodetransitionviewmodel will control when the animations will happen
        EventBus.Instance.AddListener<NavigationChannel.AutoClose>(this, AtNodeDetach);     //AtNodeDetach is called when the node is deattached, but the nodetransitionviewmodel will control when the animations will happen
        EventBus.Instance.AddListener<NavigationChannel.CloseTransitionsAndResetStack>(this, AtResetStack); //AtResetStack is called when we need to escape from the current modal and forget about the stack, for this method to work what we need to do is:
                                                                                                    //   -force close all nodes, without transitions
                                                                                                    //   -ignore both attach/deatch and clear stack history

        //put here all possible transitions, the system will traverse this list to decide which to use
        database.Add(new NodeTransitionTreeToStart());
        database.Add(new NodeTransitionStartToGame("GameStartNode", "GameNode"));
	    database.Add(new NodeTransitionStartToGame("GameStartNode", "PracticeGameNode"));
        database.Add(new NodeTransitionTreeToTWin());
        database.Add(new NodeTransitionTWinToLWin());
        database.Add(new NodeTransitionTWinToLTournament());
        
        eventBus.Publish(new StickyChannel.ProviderRequestAsync<NodeTransitionsViewModel>(this));
    }

    public void ForceClear()
    {
        fromWaitingList.Clear();
        toWaitingList.Clear();
        transitionQueue.Clear();
    }

    private void Update()
    {
        // Counters count down once per frame; with framesToWait = 1 a node gets one Update to find
        // a partner before ClearWaitingLists releases it at zero.
        List<Node> fromToRemove = new List<Node>(fromWaitingList.Keys);
        foreach (Node n in fromToRemove)
        {
            fromWaitingList[n]--;
        }

        List<Node> toToRemove = new List<Node>(toWaitingList.Keys);
        foreach (Node n in toToRemove)
        {
            toWaitingList[n]--;
        }

        // Runs after the decrement so an entry added this frame is matched or released on the very
        // next Update, not the same one.
        SearchForTransitionsInWaitingLists();
    }

    private void AtNodeAttach(NavigationChannel.Open ev)
    {
        if (ev.screen == null)
        {
            Debug.LogError("NTVM Node attached but ev.screen is null");
            return;
        }

        string screenName = ev.screen.GetType().Name;
        if (nodeList.ContainsKey(screenName))
        {
            Node node = nodeList[screenName];
            
            if (node == null)
            {
                Debug.LogError("NTVM Node is null for " + screenName);
                return;
            }
            
            if (nodeStatus[node] == NodeStatus.Attached)
            {
                Debug.LogError("TransitionManager - cannot open modal because was not closed previously " + node);
                return;
            }

            nodeStatus[node] = NodeStatus.Attached;

            //if ignoreEnterTransition is true ignore any transition and set the node to active
            if (node.ignoreEnterTransition)
            {
                Log("NTVM", "Quick fix show faster then usual ", node.ToString());
                NodeEnter(node);
                return;
            }
            
            // A dialog opening while some dialog is closing is held back and hidden, so it can be
            // paired with the closing one as a single hand-over.
            if (node.hasModal && fromWaitingList.Count > 0)
            {
                //if has modal and has a waitingFrom list, check if this node could be a match for it, else wait a few frames on this list to check the transition
                if (!toWaitingList.ContainsKey(node))
                {
                    Log("NTVM", "Put open node to waiting list (1)", node.ToString());
                    toWaitingList.Add(node, framesToWait);
                    node.HideModal();
                }
            } 
            else if (node.hasModal && database.ContainsFrom(node) != null)
            {
                //if has modal, but doesnt have waitingFrom, then forget about it, but wait a few frames on this list to check the transition
                Log("NTVM", "Put open node to waiting list (2) ", node.ToString());
                fromWaitingList.Add(node, framesToWait);
            }
            else
            {
                //if doesnt have modal or has a waitingFrom list, check if this node could be a match for it, just enter with the animation
                NodeEnter(node);
            }
        } 
        else if(!ev.screen.IsMetaScreen)
        {
            Debug.LogError("NTVM attached a screen but cannot find the node " + screenName);
        }
        PrintStack();
    }

    private void AtNodeDetach(NavigationChannel.AutoClose ev)
    {
        string screenName = ev.sender.GetType().Name;
        if (nodeList.ContainsKey(screenName))
        {
            // The lookup key is the sender cast to string while the check above uses the type
            // name; both must give the same key for a registered node.
            Node node = nodeList[(string) ev.sender];

            // Closing a node twice throws here, unlike a double open, which only logs and returns.
            if (nodeStatus[node] == NodeStatus.Detached)
            {
                throw new UnityException("TransitionManager - cannot close modal because was not opened previously " + node);
            }
            
            nodeStatus[node] = NodeStatus.Detached;

            //if ignoreExitTransition is true ignore any transition and exit the node right away
            if (node.ignoreExitTransition)
            {
                Log("NTVM", "Quick fix close game faster then usual ", node.ToString());
                NodeExit(node);
                return;
            }
            
            // A node that can start a transition is parked instead of exited, so a dialog opening
            // within the wait can take over from it.
            if (database.ContainsFrom(node) != null)
            {
                //if has a entry that un-linked with a specific "To" node, just forget about it, but wait a few frames on this list to check the transition
                if (!fromWaitingList.ContainsKey(node))
                {
                    Log("NTVM", "Put close node to waiting list ", node.ToString());
                    fromWaitingList.Add(node, framesToWait);
                }
            }
            else
            {
                // before exiting, check if this node marked to exit is part of current transition, if it is, ignore the exit request
                if (currentRunningTransition != null)
                {
                    if (currentRunningTransition.toNode == node || currentRunningTransition.fromNode == node)
                    {
                        Log("NTVM", "Ignoring close node because current transition is handling it ", node.ToString());
                        PrintStack();
                        return;
                    }
                }

                if (fromWaitingList.ContainsKey(node) || toWaitingList.ContainsKey(node))
                {
                    Log("NTVM", "Ignoring close node because is in waiting list ", node.ToString());
                }
                else
                {
                    //if doesnt have a entry that match, just exit the scene
                    NodeExit(node);
                }
            }
        }

        PrintStack();
    }

    private void SearchForTransitionsInWaitingLists()
    {
        NodeTransition t = null;
        
        List<Node> search = new List<Node>(fromWaitingList.Keys);
        foreach (Node nFrom in search)
        {
            // The from list is searched against every node in the to list; the first database
            // match wins for each from node.
            t = SearchTransitionInToWaiting(nFrom);
            if (t != null)
                transitionQueue.Add(t);
        }

        List<Node> search2 = new List<Node>(toWaitingList.Keys);
        foreach (Node nTo in search2)
        {
            t = SearchTransitionInToWaiting(nTo);
            if (t != null)
                transitionQueue.Add(t);
        }

        // Both matched nodes leave both lists, so ClearWaitingLists below cannot enter or exit
        // them on its own.
        foreach (NodeTransition tt in transitionQueue.GetDatabase())
        {
            fromWaitingList.Remove(tt.fromNode);
            fromWaitingList.Remove(tt.toNode);
            toWaitingList.Remove(tt.fromNode);
            toWaitingList.Remove(tt.toNode);
        }

        // With no match, only expired entries are released; with matches, every leftover waiting
        // node is released at once.
        if (transitionQueue.Count == 0)
        {
            ClearWaitingLists();
        }
        else
        {
            ClearWaitingLists(true);
            // Only one transition runs at a time; queued ones stay in transitionQueue until
            // currentRunningTransition is cleared.
            if (currentRunningTransition == null)
            {
                NodeTransition tt = transitionQueue.GetDatabase()[0];
                // A transition starts only once its from node is detached, meaning its close has
                // actually been requested.
                if (nodeStatus[tt.fromNode] == NodeStatus.Detached)
                {
                    currentRunningTransition = tt;
                    RunOneTransition(tt);
                }
                else if (nodeStatus[tt.fromNode] == NodeStatus.Attached)
                {
                    if (!tt.fromNode.modalView.GetModel().CurrentStatus.HasValue)
                    {
                        Log("NTVM", "Special case - hope is draw ", tt.fromNode.ToString());
                        NodeEnter(tt.fromNode);
                    }
                }
            }
        }
    }

    private void ClearWaitingLists(bool force = false)
    {
        List<Node> search = new List<Node>(fromWaitingList.Keys);
        foreach (Node node in search)
        {
            if (force || fromWaitingList[node] <= 0)
            {
                fromWaitingList.Remove(node);

                // A model with no CurrentStatus is treated as still open and entered; one with a
                // status is exited.
                if (!node.modalView.GetModel().CurrentStatus.HasValue)
                {
                    NodeEnter(node);
                }
                else
                {
                    NodeExit(node);
                }
            }
        }

        List<Node> search2 = new List<Node>(toWaitingList.Keys);
        foreach (Node node in search2)
        {
            if (force || toWaitingList[node] <= 0)
            {
                toWaitingList.Remove(node);
                NodeEnter(node);
            }
        }
    }

    private NodeTransition SearchTransitionInToWaiting(Node nodeFrom)
    {
        NodeTransition t = null;
        foreach (Node nodeTo in toWaitingList.Keys)
        {
            t = database.Contains(nodeFrom, nodeTo);
            if (t != null)
            {
                // Skips the transition object already running, since database entries are shared
                // instances reused by every match.
                if (currentRunningTransition == t)
                    continue;

                Log("NTVM", "Found transition ", t.ToString());
                // The matched nodes are written into the shared database entry; RunOneTransition
                // nulls them again when done.
                t.fromNode = nodeFrom;
                t.toNode = nodeTo;

                if (t.showBothModalsAtFoundTransitions)
                {
                    nodeFrom.ShowModal();
                    nodeTo.ShowModal();
                }

                return t;
            }
        }

        return null;
    }

    private void RunOneTransition(NodeTransition transition)
    {
        Log("NTVM", "Start transition ", transition.ToString());
        
        // Order: hide other dialogs, set up the to node, start the from exit, and only when it
        // finishes start the to enter.
        transition.status = NodeTransition.Status.NodeFromStarted;
        currentRunningTransition = transition;
        transitionQueue.Remove(transition);
        HideAllModalsBeforeTransition(currentRunningTransition);

        if (transition.hideToModalWhileFromExits)
        {
            transition.toNode.HideModal();
            Log("NTVM", "Hide modal (1)", transition.toNode.ToString());
        }
        else
        {
            Log("NTVM", "Show modal (1)", transition.toNode.ToString());
            transition.toNode.ShowModal();
        }

        transition.StartExitAnimation();
        NodeExit(transition.fromNode, ()=>
        {
            //after any "from node" transition
            transition.status = NodeTransition.Status.NodeFromFinished;
            Log("NTVM", "Transition - node left the scene", transition.fromNode.ToString());

            if (transition.hideToModalWhileFromExits)
            {
                Log("NTVM", "Show modal (2)", transition.toNode.ToString());
                transition.toNode.ShowModal();
            }

            transition.StartEnterAnimation();
            transition.status = NodeTransition.Status.NodeToStarted;
            NodeEnter(transition.toNode, ()=>
            {
                transition.status = NodeTransition.Status.NodeToFinished;
                Log("NTVM", "Transition - node entered the scene", transition.toNode.ToString());
                // Runs before the node fields are nulled, since ShowAllModalsAfterTransition skips
                // the transition's own nodes by comparing to them.
                ShowAllModalsAfterTransition(currentRunningTransition);
                if (currentRunningTransition != null && currentRunningTransition.callback != null) {
                    currentRunningTransition.callback.Invoke ();
                    // Cleared after one call so a callback never fires again when this shared
                    // transition object is reused.
                    currentRunningTransition.callback = null;
                }
                
                transition.fromNode = null;
                transition.toNode = null;
                currentRunningTransition = null;
            }, false);
        }, false);
    }

    /// <summary>
    /// By default the enter animation is skipped and the node is finished at once; only transitions
    /// pass false with a callback.
    /// </summary>
    private void NodeEnter(Node node, UnityAction callback = null, bool skipEnterAnimation = true)
    {
        Log("NTVM", "NodeEnter ", node.ToString());
        node.ShowModal();
        
        if (skipEnterAnimation)
        {
            node.AfterEnterAnimationFinished();
        }
        else
        {
            node.SetStartEnterAnimationAllowed(callback);
        }

        // Bookkeeping failures are logged and swallowed so a bad node cannot break the show that
        // has already happened.
        try {
            lastAttachedModals.Add(node.ToString());
            Bugsnag.AddToTab("transitions", "lastAttachedModals", lastAttachedModals.GetAllAsString());
            Log("NTVM", "lastAttachedModals: " + lastAttachedModals.GetAllAsString());

            if (node.screen != null)
            {
                if (node.hasModal)
                {
                    // A node with a modal joins the order only once its modal exists; moving it to
                    // the end makes it the newest on top.
                    if (node.modal != null)
                    {
                        modalsOrderOnScene[node.screen.screenType].Remove(node);
                        modalsOrderOnScene[node.screen.screenType].Add(node);
                    }
                }
                else
                {
                    modalsOrderOnScene[node.screen.screenType].Remove(node);
                    modalsOrderOnScene[node.screen.screenType].Add(node);
                }
            }
            FindTopModal();
        } catch (Exception ex) {
            Logger.Exception (ex);
        }
    }

    private void NodeExit(Node node, UnityAction callback = null, bool skipExitAnimation = true)
    {
        Log("NTVM", "NodeExit ", node.ToString());
        if (skipExitAnimation)
        {
            node.AfterExitAnimationFinished();
        }
        else
        {
            node.SetStartExitAnimationAllowed(callback);
        }

        try {
            lastDettachedModals.Add(node.ToString());
            Bugsnag.AddToTab("transitions", "lastDettachedModals", lastDettachedModals.GetAllAsString());

            if (node.screen != null)
            {
                modalsOrderOnScene[node.screen.screenType].Remove(node);
            }
            FindTopModal();
        } catch (Exception ex) {
            Logger.Exception (ex);
        }
    }

    protected void FindTopModal()
    {
        try
        {
            Node newTopNode = null;
            //check down not including base
            var values = Enum.GetValues(typeof(ScreenType));
            // Screen types are walked from the last enum value down, so later-declared types count
            // as on top of earlier ones.
            Array.Reverse(values);
            foreach (ScreenType screenType in values)
            {
                for (int i = modalsOrderOnScene[screenType].Count-1; i >= 0; i--)
                {
                    Node node = modalsOrderOnScene[screenType][i];

                    // Inside one type the newest entry is tried first; hidden nodes and ones with
                    // no modalView are skipped.
                    if (node.isVisible() && node.modalView != null)
                    {
                        newTopNode = node;
                        break;
                    }
                }

                if (newTopNode != null)
                    break;
            }


            // Events are published only when the top node changes, including to null, so listeners
            // are not spammed each call.
            if (newTopNode != topModal)
            {
                if (topModal != null)
                {
                    topModal = null;
                }

                if (newTopNode != null)
                {
                    topModal = newTopNode;
                    
                    Log("NTVM ", "the front/top modal is " + topModal.GetType().Name);
                    
                    EventBus.Instance.Publish<CurrentModal>(new CurrentModal { modalName = topModal.GetType().Name + "  " + topModal.screen.GetType().Name + " " + topModal.modalView.modalContent.GetType().Name});
                }
                EventBus.Instance.Publish<SlotChannel.CurrentModalChanged>(new SlotChannel.CurrentModalChanged(GetTopModalView()));
                
            }
        }
        catch (Exception e) 
        {
            if (enabledLogging) {
                Logger.Warn ("NodeTransitionsViewModel.FindTopModal caught exception " + e.Message);
            }
        }
    }

    public void RegisterNode(string screenName, Node node)
    {
        // Only the first node for a screen name is kept, and nodes without a modal are never
        // tracked.
        if (!nodeList.ContainsKey(screenName) && node != null && node.hasModal)
        {
            nodeList.Add(screenName, node);
            // Every registered node starts detached, so its first attach passes the double-open
            // check.
            nodeStatus[node] = NodeStatus.Detached;
        }
    }

    private void PrintStack()
    {
        Log("NTVM", "Modal Stack: ", DumpStack());
    }

    public string DumpStack()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("/");
        // Lists attached nodes in dictionary order, which is not the visual stack order; example
        // output "/NodeA/NodeB/".
        foreach (Node node in nodeStatus.Keys)
        {
            if (nodeStatus[node] == NodeStatus.Attached)
            {
                sb.Append(node.GetType().Name);
                sb.Append("/");
            }
        }

        return sb.ToString();
    }

    public void HideAllModalsBeforeTransition(NodeTransition transition) 
    {
        foreach (Node node in nodeStatus.Keys)
        {
            //check attached / visible nodes
            if (nodeStatus[node] == NodeStatus.Detached)
            {
                continue;
            }
            
            //ignore the modals related to the transition
            if (transition.fromNode == node)
            {
                continue;
            }
            if (transition.toNode == node)
            {
                continue;
            }
            
            node.HideModal();
            
        }
    }

    public void ShowAllModalsAfterTransition(NodeTransition transition) 
    {
        foreach (Node node in nodeStatus.Keys)
        {
            //check attached / visible nodes
            if (nodeStatus[node] == NodeStatus.Detached)
            {
                continue;
            }
            
            //ignore the modals related to the transition
            if (transition.fromNode == node)
            {
                continue;
            }
            if (transition.toNode == node)
            {
                continue;
            }
            
            node.ShowModal();
            
        }
    }

    public Node GetTopNode()
    {
        return topModal;
    }

    public Modal GetTopModal()
    {
        if (topModal != null)
        {
            return topModal.modal;
        }

        return null;
    }
    
    public ModalViewModel GetTopModalView()
    {
        if (topModal != null)
        {
            return topModal.modalView;
        }

        return null;
    }

    /// <summary>
    /// If no transition is running or it has already finished, the callback runs immediately;
    /// otherwise it replaces any earlier pending callback.
    /// </summary>
    public void AddCallbackToCurrentTransition(UnityAction callback)
    {
        if (currentRunningTransition != null)
        {
            Log("currentRunningTransition not null , status = " + currentRunningTransition.status);
            if (currentRunningTransition.status == NodeTransition.Status.NodeToFinished)
            {
                //nothing to wait
                if (callback != null)
                    callback.Invoke();
            }
            else
            {
                //wait
                Log("Adding callback to current transition!");
                currentRunningTransition.callback = callback;
            }
        }
        else
        {
            Log("no transition running, immediate callback");
            //nothing to wait
            if (callback != null)
                callback.Invoke();
        }
    }

    private void AtResetStack(NavigationChannel.CloseTransitionsAndResetStack ev) {
        //somehow update is running but nothing is going on due to frame ordering, next frame it works
        StartCoroutine(ResetStackWithDelay(ev));
    }

    protected IEnumerator ResetStackWithDelay(NavigationChannel.CloseTransitionsAndResetStack ev)
    {
        // Waits one frame before resetting so this frame's Update has already run.
        yield return true;

        // The reset is deferred until the running transition ends, so the waiting lists are not
        // cleared while its callbacks are still pending.
        AddCallbackToCurrentTransition(() =>{
            ForceClear();
            EventBus.Instance.Publish(new NavigationChannel.ResetStack(ev.args));
        });
    }
}
