// Stand-in for the Spine runtime's Skeleton, Bone and Slot: the setup pose of one skeleton instance (bones do not animate).
using UnityEngine;

namespace Spine
{
    public class Skeleton
    {
        public SkeletonData Data { get; }
        public ExposedList<Bone> Bones { get; } = new ExposedList<Bone>();
        public ExposedList<Slot> Slots { get; } = new ExposedList<Slot>();
        public bool FlipX { get; set; }

        internal Skeleton(SkeletonData data)
        {
            Data = data;
            foreach (var bd in data.Bones)
            {
                var parent = bd.Parent == null ? null : Bones.Items[bd.Parent.Index];
                var bone = new Bone(bd, this, parent);
                parent?.Children.Add(bone);
                Bones.Add(bone);
            }
            foreach (var sd in data.Slots) Slots.Add(new Slot(sd, Bones.Items[sd.BoneData.Index]));
        }

        public Bone FindBone(string boneName)
        {
            foreach (var b in Bones) if (b.Data.Name == boneName) return b;
            return null;
        }

        public Slot FindSlot(string slotName)
        {
            foreach (var s in Slots) if (s.Data.Name == slotName) return s;
            return null;
        }

        public void SetToSetupPose()
        {
            SetBonesToSetupPose();
            foreach (var s in Slots) s.SetToSetupPose();
        }

        /// <summary>Bones never leave the setup pose here, so there is nothing to reset.</summary>
        public void SetBonesToSetupPose() { }
    }

    public class Bone
    {
        public BoneData Data { get; }
        internal readonly Skeleton Skeleton;
        public Bone Parent { get; }
        public ExposedList<Bone> Children { get; } = new ExposedList<Bone>();

        internal Bone(BoneData data, Skeleton skeleton, Bone parent) { Data = data; Skeleton = skeleton; Parent = parent; }

        /// <summary>The bone's position in the skeleton's space: its setup offsets summed up the chain, mirrored by FlipX.</summary>
        Vector2 SkeletonPosition()
        {
            float x = 0, y = 0;
            for (var b = this; b != null; b = b.Parent) { x += b.Data.X; y += b.Data.Y; }
            return new Vector2(Skeleton.FlipX ? -x : x, y);
        }

        /// <summary>World position of the bone for a skeleton drawn by the given transform.</summary>
        public Vector3 GetWorldPosition(Transform parentTransform)
        {
            var p = SkeletonPosition();
            return parentTransform.TransformPoint(new Vector3(p.x, p.y, 0));
        }
    }

    public class Slot
    {
        public SlotData Data { get; }
        public Bone Bone { get; }
        public Attachment Attachment;
        public float R, G, B, A;

        internal Slot(SlotData data, Bone bone) { Data = data; Bone = bone; SetToSetupPose(); }

        public void SetColor(Color color) { R = color.r; G = color.g; B = color.b; A = color.a; }

        internal void SetToSetupPose()
        {
            R = G = B = A = 1;
            Attachment = Data.SetupAttachment;
        }
    }
}
