/*
 * Fills a tree node with the public members of a type taken from the Fiddler executable, for
 * browsing in the editor. It loads that assembly by the path from CONFIG.GetPath("fiddler"), looks
 * up the named type and the CodeDescription attribute type, then adds four groups of child nodes
 * in a fixed order: fields (green), properties (blue), events (purple) and methods (default
 * colour). Each group is sorted by node text on its own before being appended. Descriptions read
 * from the attribute become tooltips, and fields, events and methods appear only when they carry
 * the attribute.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace FSE {
    // Helper class to inspect Fiddler class hierarchy
    internal static class ClassExplorer {
        /// <summary>
        /// The root is cleared first, so a repeat call replaces the old list; when a type lookup
        /// fails, a message box is shown and the root stays empty.
        /// </summary>
        internal static void CalcTreeView(TreeNode oClassRoot, string sClassName) {
            oClassRoot.Nodes.Clear();
            // GetPath throws InvalidOperationException when Fiddler.exe is missing or its signer
            // does not match, and nothing here catches it, so the caller receives it.
            Assembly oAssembly = Assembly.LoadFrom(CONFIG.GetPath("fiddler"));
            // The attribute type comes from the loaded assembly rather than a compile-time
            // reference, which is why each Description is later fetched by calling its getter by
            // name with InvokeMember.
            Type tCustomDesc = oAssembly.GetType("Fiddler.CodeDescription");
            if (null == tCustomDesc) {
                MessageBox.Show("CodeDescription Type not found.  Are you running the latest version of Fiddler?", "Type Missing");
                return;
            }
            else {
                // Assembly.GetType matches full type names, so sClassName must include its
                // namespace.
                Type tClass = oAssembly.GetType(sClassName);
                if (null == tClass) {
                    MessageBox.Show("Type " + sClassName + " not found.  Are you running the latest version of Fiddler?", "Type Missing");
                    return;
                }
                else {
                    string sDescription = null;
                    List<TreeNode> alResult = new List<TreeNode>();
                    // With no binding flags, GetFields returns only public fields, both static and
                    // instance.
                    FieldInfo[] rgFields = tClass.GetFields();
                    foreach (FieldInfo info in rgFields) {
                        // Node text is name and type joined by a colon, so a field named x of type
                        // Int32 becomes "x:System.Int32".
                        TreeNode oNew = new TreeNode(info.Name + ":" + info.FieldType.ToString());
                        oNew.ForeColor = Color.Green;
                        object[] rgDesc = info.GetCustomAttributes(tCustomDesc, false);
                        if (rgDesc.Length > 0) {
                            // Only add to TreeView when it has a description
                            sDescription = (string)rgDesc[0].GetType().InvokeMember("get_Description", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, rgDesc[0], null);
                            oNew.ToolTipText = sDescription;
                            alResult.Add(oNew);
                        }
                    }
                    // Sorting each group separately keeps the group order fixed while ordering
                    // members alphabetically within a group.
                    alResult.Sort((TreeNode n1, TreeNode n2) => String.Compare(n1.Text, n2.Text));
                    foreach (TreeNode oNewNode in alResult) {
                        oClassRoot.Nodes.Add(oNewNode);
                    }
                    // The list is reused for the next group; the nodes already added stay under
                    // the root.
                    alResult.Clear();
                    PropertyInfo[] rgProps = tClass.GetProperties();
                    foreach (PropertyInfo info in rgProps) {
                        TreeNode oNew = new TreeNode(info.Name + ":" + info.PropertyType.ToString());
                        oNew.ForeColor = Color.Blue;
                        Attribute attr = Attribute.GetCustomAttribute(info, tCustomDesc);
                        // Unlike the other groups, every public property is listed, and one
                        // without the attribute gets an empty tooltip.
                        if (null == attr) {
                            sDescription = String.Empty;
                        }
                        else {
                            sDescription = (string)attr.GetType().InvokeMember("get_Description", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, attr, null);
                        }
                        oNew.ToolTipText = sDescription;
                        alResult.Add(oNew);
                    }
                    alResult.Sort((TreeNode n1, TreeNode n2) => String.Compare(n1.Text, n2.Text));
                    foreach (TreeNode oNewNode in alResult) {
                        oClassRoot.Nodes.Add(oNewNode);
                    }
                    alResult.Clear();
                    EventInfo[] rgEvents = tClass.GetEvents();
                    foreach (EventInfo info in rgEvents) {
                        Attribute attr = Attribute.GetCustomAttribute(info, tCustomDesc);
                        if (null != attr) {
                            sDescription = (string)attr.GetType().InvokeMember("get_Description",
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                null, attr, null);

                            // Event nodes show only the name, with no type.
                            TreeNode oNew = new TreeNode(info.Name);
                            oNew.ToolTipText = sDescription;
                            oNew.ForeColor = Color.Purple;
                            alResult.Add(oNew);
                        }
                    }
                    alResult.Sort((TreeNode n1, TreeNode n2) => string.Compare(n1.Text, n2.Text));
                    foreach (TreeNode oNewNode in alResult) {
                        oClassRoot.Nodes.Add(oNewNode);
                    }
                    alResult.Clear();
                    // GetMethods also returns property accessors, which the name check below
                    // removes.
                    MethodInfo[] rgMethods = tClass.GetMethods();
                    foreach (MethodInfo info in rgMethods) {
                        Attribute attr = Attribute.GetCustomAttribute(info, tCustomDesc);
                        if (null != attr) {
                            sDescription = (string)attr.GetType().InvokeMember("get_Description",
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                null, attr, null);

                            // Skip private methods, plus getters and setters for properties
                            if (info.IsPublic && (!info.Name.StartsWith("get_")) && (!info.Name.StartsWith("set_"))) {
                                // Only parameter names are kept, each followed by a space, so a
                                // method Foo with parameters a and b gives "Foo(a b )", and one
                                // with none gives "Foo()".
                                string sMethodParams = info.Name; // Concat all of the method signature bits:
                                ParameterInfo[] rgParameters = info.GetParameters();
                                sMethodParams += "(";
                                foreach (ParameterInfo param in rgParameters) {
                                    sMethodParams += param.Name + " ";
                                }
                                sMethodParams += ")";

                                // No colour is set, so method nodes use the tree's default colour.
                                TreeNode oNew = new TreeNode(sMethodParams);
                                oNew.ToolTipText = sDescription;

                                alResult.Add(oNew);
                            }
                        }
                    }
                    alResult.Sort((TreeNode n1, TreeNode n2) => string.Compare(n1.Text, n2.Text));
                    foreach (TreeNode oNewNode in alResult) {
                        oClassRoot.Nodes.Add(oNewNode);
                    }
                }
            }
        }
    }
}
