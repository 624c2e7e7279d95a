/*
 * Resolves a type and a method from metadata tokens in the executing assembly's first module. It
 * stores, in every non-public static field of that type, a delegate that invokes the method.
 * Static methods are bound directly with Delegate.CreateDelegate. Instance methods get an emitted
 * DynamicMethod whose first parameter is the receiver, followed by the method's own parameters
 * forwarded unchanged to the call. The module handle is set once by the static constructor and
 * shared by all calls.
 */
using System;
using System.Reflection.Emit;
using System.Reflection;

namespace App.Media
{
	sealed class MethodFieldBinder
	{
		private static ModuleHandle moduleHandle;

		static MethodFieldBinder()
		{
			if (typeof(MulticastDelegate) != null)
			{
				moduleHandle = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].ModuleHandle;
			}
		}

		public MethodFieldBinder()
		{
		}

		public static void BindDelegateFields(int typeToken, int methodToken, int genericTypeToken)
		{
			Type targetType;
			MethodInfo method;
			try
			{
				targetType = Type.GetTypeFromHandle(moduleHandle.ResolveTypeHandle(typeToken));
				// 0xFFFFFF means no generic context; any other value is a type token whose handle
				// is passed so methods declared on generic types resolve.
				method = (MethodInfo)(genericTypeToken == (int)(0xFFFFFF) ? MethodBase.GetMethodFromHandle(moduleHandle.ResolveMethodHandle(methodToken)) : MethodBase.GetMethodFromHandle(moduleHandle.ResolveMethodHandle(methodToken), moduleHandle.ResolveTypeHandle(genericTypeToken)));
			}
			catch (Exception)
			{
				throw;
			}
			FieldInfo[] fields = targetType.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField);
			for (int i = 0; i < fields.Length; i++)
			{
				FieldInfo field = fields[i];
				try
				{
					Delegate boundDelegate;
					// A static method needs no wrapper, since the field's delegate type binds to
					// it as it is. A mismatch throws, and the empty catch leaves that field unset.
					if (method.IsStatic)
					{
						boundDelegate = Delegate.CreateDelegate(field.FieldType, method);
					}
					else
					{
						ParameterInfo[] parameters = method.GetParameters();
						int argumentCount = parameters.Length + 1;
						Type[] argumentTypes = new Type[argumentCount];
						// The receiver comes first: a value type is passed by reference so the
						// call acts on the caller's struct, while any reference type is typed as
						// object. A method with two parameters thus gets a three-parameter
						// wrapper.
						argumentTypes[0] = method.DeclaringType.IsValueType ? method.DeclaringType.MakeByRefType() : typeof(object);
						for (int j = 1; j < argumentCount; j++)
						{
							argumentTypes[j] = parameters[j - 1].ParameterType;
						}
						DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, method.ReturnType, argumentTypes, targetType, true);
						ILGenerator il = dynamicMethod.GetILGenerator();
						il.Emit(OpCodes.Ldarg_0);
						if (argumentCount > 1)
						{
							il.Emit(OpCodes.Ldarg_1);
						}
						if (argumentCount > 2)
						{
							il.Emit(OpCodes.Ldarg_2);
						}
						if (argumentCount > 3)
						{
							il.Emit(OpCodes.Ldarg_3);
						}
						if (argumentCount > 4)
						{
							for (int k = 4; k < argumentCount; k++)
							{
								il.Emit(OpCodes.Ldarg_S, (byte)k);
							}
						}
						// Fields that are protected internal get callvirt, which dispatches to
						// overrides and checks the receiver for null; all other fields get a
						// direct call.
						il.Emit(field.IsFamilyOrAssembly ? OpCodes.Callvirt : OpCodes.Call, method);
						il.Emit(OpCodes.Ret);
						boundDelegate = dynamicMethod.CreateDelegate(field.FieldType);
					}
					field.SetValue(null, boundDelegate);
				}
				catch (Exception) { }
			}
		}
	}

#pragma warning disable 169
}
