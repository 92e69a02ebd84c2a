// Stands in for PlayMaker's PlayMakerFSM and Fsm: records the events an FSM gets, keeps its named variables,
// maps events to steps through its `events` table ("Event=Method1,Method2", see Step) and runs FsmStateActions.
// A step "state:Name" puts the FSM in that state; an entry "Event@Name=..." acts only in it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HutongGames.PlayMaker;

public class PlayMakerFSM : MonoBehaviour
{
    public static List<string> BroadcastLog = new List<string>();

    public string FsmName;
    public string[] events;
    public List<string> ReceivedEvents = new List<string>();
    public string ActiveStateName;

    private Fsm theFsm;
    private List<FsmStateAction> theActions = new List<FsmStateAction>();

    public Fsm Fsm
    {
        get
        {
            if (theFsm == null)
            {
                theFsm = new Fsm(this);
            }
            return theFsm;
        }
    }

    public FsmVariables FsmVariables
    {
        get { return Fsm.Variables; }
    }

    public static void BroadcastEvent(string fsmEventName)
    {
        BroadcastLog.Add(fsmEventName);
        foreach (PlayMakerFSM fsm in FindObjectsOfType<PlayMakerFSM>())
        {
            if (fsm != null)
            {
                fsm.SendEvent(fsmEventName);
            }
        }
    }

    public void SendEvent(string eventName)
    {
        ReceivedEvents.Add(eventName);
        Act(eventName);
    }

    // The graph's start state: the table's "Start" entry.
    void Start()
    {
        Act("Start");
    }

    private void Act(string eventName)
    {
        if (events == null)
        {
            return;
        }
        foreach (string entry in events)
        {
            int split = entry.IndexOf('=');
            string[] head = split < 0 ? null : entry.Substring(0, split).Trim().Split('@');
            if (head == null || head[0] != eventName || (head.Length > 1 && head[1] != ActiveStateName))
            {
                continue;
            }
            foreach (string step in entry.Substring(split + 1).Split(','))
            {
                Step(step.Trim());
            }
        }
    }

    // One step of a table entry: "state:Name", "run:Action", "Variable:=Target.Property", "Target.Method", or
    // "Method" sent upwards from this object; a method gets this FSM as its argument.
    private void Step(string step)
    {
        int dot = step.LastIndexOf('.');
        if (step.StartsWith("state:"))
        {
            ActiveStateName = step.Substring(6);
        }
        else if (step.StartsWith("run:"))
        {
            RunAction(Bind(step.Substring(4)));
        }
        else if (step.Contains(":="))
        {
            string property = step.Substring(dot + 1);
            int assign = step.IndexOf(":=");
            object value = Target(step.Substring(assign + 2, dot - assign - 2)).GetComponents<Component>()
                .Select(c => c.GetType().GetProperty(property)?.GetValue(c)).First(v => v != null);
            if (value is System.Enum e)
                FsmVariables.GetFsmEnum(step.Substring(0, assign)).Value = e;
            else
                FsmVariables.GetFsmObject(step.Substring(0, assign)).Value = value as Object;
        }
        else if (dot > 0)
        {
            Target(step.Substring(0, dot)).SendMessage(step.Substring(dot + 1), this);
        }
        else if (step.Length > 0)
        {
            gameObject.SendMessageUpwards(step, this);
        }
    }

    // A step's target: a child at that path, else the object held in the FSM's object variable of that name.
    private GameObject Target(string name)
    {
        Transform child = transform.Find(name);
        if (child != null)
        {
            return child.gameObject;
        }
        Object held = FsmVariables.GetFsmObject(name).Value;
        return held is Component c ? c.gameObject : held as GameObject;
    }

    // "Event=run:Action" in the table: the action's Fsm variable fields take this FSM's variables of the same
    // name (first letter upper case), its FsmEvent fields send events named after the fields.
    private FsmStateAction Bind(string typeName)
    {
        FsmStateAction action = (FsmStateAction)System.Activator.CreateInstance(Prefabs.FindType(typeName));
        foreach (System.Reflection.FieldInfo f in action.GetType().GetFields())
        {
            if (f.FieldType == typeof(FsmEvent))
                f.SetValue(action, FsmEvent.GetFsmEvent(f.Name));
            else if (typeof(NamedVariable).IsAssignableFrom(f.FieldType))
                f.SetValue(action, typeof(FsmVariables).GetMethod("Get").MakeGenericMethod(f.FieldType).Invoke(FsmVariables, new object[] { char.ToUpper(f.Name[0]) + f.Name.Substring(1) }));
        }
        return action;
    }

    // Runs one action as a state would: OnEnter now, OnUpdate each frame until Finish(), then the FINISHED event.
    public void RunAction(FsmStateAction action)
    {
        action.Init(Fsm);
        action.OnEnter();
        if (action.Finished)
        {
            SendEvent(FsmEvent.Finished.Name);
        }
        else
        {
            theActions.Add(action);
        }
    }

    void Update()
    {
        foreach (FsmStateAction action in theActions.ToArray())
        {
            action.OnUpdate();
            if (action.Finished)
            {
                theActions.Remove(action);
                SendEvent(FsmEvent.Finished.Name);
            }
        }
    }
}

namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        public Fsm(PlayMakerFSM owner)
        {
            FsmComponent = owner;
            Variables = new FsmVariables();
        }

        public PlayMakerFSM FsmComponent { get; private set; }
        public MonoBehaviour Owner { get { return FsmComponent; } }
        public GameObject GameObject { get { return FsmComponent.gameObject; } }
        public string Name { get { return FsmComponent.FsmName; } }
        public FsmVariables Variables { get; private set; }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null)
            {
                FsmComponent.SendEvent(fsmEvent.Name);
            }
        }

        public void Event(string fsmEventName)
        {
            FsmComponent.SendEvent(fsmEventName);
        }

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null)
            {
                return null;
            }
            return ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner ? GameObject : ownerDefault.GameObject.Value;
        }
    }

    // The graph's variables are missing, so a variable asked for by name is made on first use.
    public class FsmVariables
    {
        private Dictionary<string, NamedVariable> theVariables = new Dictionary<string, NamedVariable>();

        public T Get<T>(string name) where T : NamedVariable, new()
        {
            NamedVariable v;
            if (!theVariables.TryGetValue(name, out v))
            {
                v = new T { Name = name };
                theVariables[name] = v;
            }
            return v as T;
        }

        public FsmEnum GetFsmEnum(string name) { return Get<FsmEnum>(name); }
        public FsmObject GetFsmObject(string name) { return Get<FsmObject>(name); }
    }
}
