// Stand-in for Grasshopper, written for the DORLATO and LanvaRio plug-ins: the kernel types their
// components use, and a solve that runs a component once on the data a host gives its inputs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list }

    public enum GH_Exposure { hidden, primary, secondary }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name { get { return null; } }
        public virtual Bitmap Icon { get { return null; } }
        public virtual string Description { get { return null; } }
        public virtual Guid Id { get { return Guid.Empty; } }
        public virtual string AuthorName { get { return null; } }
        public virtual string AuthorContact { get { return null; } }
    }

    // An input or output of a component. Data: what the host gives an input, or what the solve
    // set on an output.
    public class GH_Param
    {
        public string Name { get; set; }
        public string NickName { get; set; }
        public string TypeName { get; set; }
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public List<object> Default { get; } = new List<object>();
        public List<object> Data { get; } = new List<object>();
    }

    public class GH_ComponentParams
    {
        public List<GH_Param> Input { get; } = new List<GH_Param>();
        public List<GH_Param> Output { get; } = new List<GH_Param>();
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        void SetData(int index, object data);
        void SetDataList(int index, IEnumerable data);
    }

    public abstract class GH_Component
    {
        /// <summary>
        /// The description argument is dropped here, while Grasshopper keeps it as the component's
        /// Description.
        /// </summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public GH_ComponentParams Params { get; } = new GH_ComponentParams();
        public string Message { get; set; }
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure { get { return GH_Exposure.primary; } }
        protected virtual Bitmap Icon { get { return null; } }
        public Bitmap IconImage { get { return Icon; } }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        // Solves once: inputs without data use their defaults; outputs hold what SolveInstance sets.
        public void Solve()
        {
            Message = null;
            foreach (GH_Param output in Params.Output)
            {
                output.Data.Clear();
            }
            foreach (GH_Param input in Params.Input)
            {
                if (!input.Optional && input.Data.Count == 0 && input.Default.Count == 0)
                {
                    // Here a required input without data only sets Message and skips the solve;
                    // Grasshopper reports this text as a runtime warning on the component, not in
                    // Message.
                    Message = "Input parameter " + input.Name + " failed to collect data";
                    return;
                }
            }
            try
            {
                // SolveInstance runs once here on all the data, whereas Grasshopper calls it once
                // per iteration, matching items across inputs that have item access.
                SolveInstance(new DataAccess(this));
            }
            catch (Exception e)
            {
                Message = "Solution exception: " + e.Message;
            }
        }

        public abstract class GH_ParamManager
        {
            readonly List<GH_Param> parameters;

            internal GH_ParamManager(List<GH_Param> parameters)
            {
                this.parameters = parameters;
            }

            public GH_Param this[int index] { get { return parameters[index]; } }

            // Hiding turns off a parameter's preview; nothing is drawn here.
            public void HideParameter(int index)
            {
            }

            void Add(string type, string name, string nickname, GH_ParamAccess access, IEnumerable defaults)
            {
                var p = new GH_Param { Name = name, NickName = nickname, TypeName = type, Access = access };
                if (defaults != null)
                {
                    p.Default.AddRange(defaults.Cast<object>());
                }
                parameters.Add(p);
            }

            public void AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string defaultValue = null)
            {
                Add("Text", name, nickname, access, defaultValue == null ? null : new[] { defaultValue });
            }

            public void AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<string> defaultValues)
            {
                Add("Text", name, nickname, access, defaultValues);
            }

            public void AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double? defaultValue = null)
            {
                Add("Number", name, nickname, access, defaultValue == null ? null : new[] { defaultValue.Value });
            }

            public void AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int? defaultValue = null)
            {
                Add("Integer", name, nickname, access, defaultValue == null ? null : new[] { defaultValue.Value });
            }

            public void AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool? defaultValue = null)
            {
                Add("Boolean", name, nickname, access, defaultValue == null ? null : new[] { defaultValue.Value });
            }

            public void AddPointParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                Add("Point", name, nickname, access, null);
            }

            public void AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                Add("Vector", name, nickname, access, null);
            }

            public void AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                Add("Curve", name, nickname, access, null);
            }

            public void AddSurfaceParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                Add("Surface", name, nickname, access, null);
            }

            public void AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                Add("Mesh", name, nickname, access, null);
            }

            public void AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                Add("Brep", name, nickname, access, null);
            }
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<GH_Param> parameters) : base(parameters)
            {
            }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<GH_Param> parameters) : base(parameters)
            {
            }
        }

        class DataAccess : IGH_DataAccess
        {
            readonly GH_Component component;

            public DataAccess(GH_Component component)
            {
                this.component = component;
            }

            List<object> Items(int index)
            {
                GH_Param input = component.Params.Input[index];
                return input.Data.Count > 0 ? input.Data : input.Default;
            }

            // As Grasshopper converts: the value itself, or a number, integer, boolean or text
            // changed into the type asked for.
            bool Convert<T>(object item, out T value)
            {
                value = default(T);
                if (item is T same)
                {
                    value = same;
                    return true;
                }
                try
                {
                    if (item is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
                    {
                        value = (T)System.Convert.ChangeType(item, typeof(T), CultureInfo.InvariantCulture);
                        return true;
                    }
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                }
                // This stub writes conversion failures into Message; Grasshopper shows them as
                // runtime errors instead.
                component.Message = "Data conversion failed from " + (item == null ? "null" : item.GetType().Name) + " to " + typeof(T).Name;
                return false;
            }

            public bool GetData<T>(int index, ref T destination)
            {
                List<object> items = Items(index);
                if (items.Count == 0 || !Convert(items[0], out T value))
                {
                    return false;
                }
                destination = value;
                return true;
            }

            public bool GetDataList<T>(int index, List<T> list)
            {
                List<object> items = Items(index);
                foreach (object item in items)
                {
                    if (!Convert(item, out T value))
                    {
                        return false;
                    }
                    list.Add(value);
                }
                return items.Count > 0;
            }

            public void SetData(int index, object data)
            {
                // Each call replaces the output's data; in Grasshopper, calls from successive
                // iterations add up.
                List<object> output = component.Params.Output[index].Data;
                output.Clear();
                output.Add(data);
            }

            public void SetDataList(int index, IEnumerable data)
            {
                List<object> output = component.Params.Output[index].Data;
                output.Clear();
                output.AddRange(data.Cast<object>());
            }
        }
    }
}
