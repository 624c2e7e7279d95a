/*
 * Resolves a type and a constructor from metadata tokens in the executing assembly's first module.
 * It fills every non-public static field of that type with a delegate that runs the constructor on
 * existing storage. The emitted DynamicMethod takes a reference to an instance of the declaring
 * type, followed by the constructor's parameters. It calls the constructor directly on that
 * reference and returns nothing, so the caller's variable is initialized in place. The module
 * handle comes from the static constructor and is shared by all calls.
 */
using System;
using System.Reflection.Emit;
using System.Reflection;

namespace App.Media
{
	sealed class StructMethodFieldBinder
	{
		private static ModuleHandle moduleHandle;

		static StructMethodFieldBinder()
		{
			if (typeof(MulticastDelegate) != null)
			{
				moduleHandle = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].ModuleHandle;
			}
		}

		public StructMethodFieldBinder()
		{
		}

		public static void BindDelegateFields(int typeToken, int methodToken, int genericTypeToken)
		{
			Type targetType;
			ConstructorInfo constructor;
			try
			{
				targetType = Type.GetTypeFromHandle(moduleHandle.ResolveTypeHandle(typeToken));
				// Unless it equals 0xFFFFFF, the third token supplies the declaring type's handle
				// so that a constructor of a generic type resolves.
				constructor = (ConstructorInfo)(genericTypeToken == (int)(0xFFFFFF) ? MethodBase.GetMethodFromHandle(moduleHandle.ResolveMethodHandle(methodToken)) : MethodBase.GetMethodFromHandle(moduleHandle.ResolveMethodHandle(methodToken), moduleHandle.ResolveTypeHandle(genericTypeToken)));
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
					ParameterInfo[] parameters = constructor.GetParameters();
					int argumentCount = parameters.Length + 1;
					Type[] argumentTypes = new Type[argumentCount];
					// The first parameter is a by-reference to the declaring type, which for a
					// struct lets the constructor write its fields into the caller's variable. A
					// constructor taking one int yields a wrapper taking that reference and an
					// int.
					argumentTypes[0] = constructor.DeclaringType.MakeByRefType();
					for (int j = 1; j < argumentCount; j++)
					{
						argumentTypes[j] = parameters[j - 1].ParameterType;
					}
					DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, null, argumentTypes, targetType, true);
					ILGenerator il = dynamicMethod.GetILGenerator();
					// argumentCount is at least 1 here, so the reference is always loaded first,
					// then each constructor argument in order, with ldarg.s from index 4.
					if (argumentCount > 0)
					{
						il.Emit(OpCodes.Ldarg_0);
					}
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
					// call, unlike newobj, runs the constructor as an ordinary instance method on
					// the loaded reference and allocates nothing, which matches the wrapper's void
					// return.
					il.Emit(OpCodes.Call, constructor);
					il.Emit(OpCodes.Ret);
					boundDelegate = dynamicMethod.CreateDelegate(field.FieldType);
					field.SetValue(null, boundDelegate);
				}
				catch (Exception) { }
			}
		}
	}

#pragma warning disable 169
}
