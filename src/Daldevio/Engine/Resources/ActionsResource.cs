/*
 * Plain data classes describe animation actions: a named time range with loop and speed values,
 * per-bone channels of rotation, translation and scaling keys, and per-bone boolean visibility
 * keys. ActionsResource holds the action array and finds an action by name, returning null when
 * none matches.
 */
using System;
using Microsoft.Xna.Framework;


namespace Daldevio.Engine.Resources
{
    public sealed class ActionsResource
    {
        public ActionResource[] ActionList;

        public ActionsResource() { }
        /// <summary>
        /// The scan runs in array order, so the first action whose name compares equal wins.
        /// CompareTo is culture-sensitive, so this is not a strict ordinal match.
        /// </summary>
        public ActionResource this[string name] {
            get {
                for (int i = 0; i < ActionList.Length; i++)
                {
                    ActionResource action = ActionList[i];
                    if (action.Name.CompareTo(name) == 0)
                        return action;
                }
                return null;    
            }
        }
    }

    public sealed class ActionResource
    {
        public string Name;
        public int BeginTime;
        public int EndTime;
        public float Loop;
        public float Speed;

        public BoneChannelResource[] BoneChannelList;
        public BoolChannelResource[] BoolChannelList;

        public ActionResource() { }
        /// <summary>
        /// For example, BeginTime 10 and EndTime 40 give 30; the result is negative if EndTime is
        /// below BeginTime.
        /// </summary>
        public int Duration {
            get { return EndTime - BeginTime; }
        }
    }

    public sealed class BoolChannelResource
    {
        public int BoneIndex;

        public enum TargetType
        {
            Visiable,
        }
        public TargetType Type;

        public bool[] KeyList;

        public BoolChannelResource() { }
    }

    public sealed class BoneChannelResource
    {
        public int BoneIndex;
        
        public Quaternion[] Rotation;
        public Vector3[] Translation;
        public Vector3[] Scaling;

	    public BoneChannelResource() { }
    }
}
