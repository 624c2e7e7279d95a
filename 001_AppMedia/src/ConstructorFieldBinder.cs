/*
 * Resolves a type and a constructor from metadata tokens in the executing assembly's first module.
 * It then fills every non-public static field of that type with a delegate that calls the
 * constructor. For each field it emits a DynamicMethod that pushes all arguments in order, runs
 * newobj on the constructor and returns the new object. The delegate is created with the field's
 * own type. The module handle is set once in the static constructor and shared by every call.
 */
using System;
using System.Reflection.Emit;
using System.Reflection;

namespace App.Media
{
	sealed class ConstructorFieldBinder
	{
		/// <summary>
		/// Handle of the assembly's first module; every token passed to BindDelegateFields is
		/// resolved against it.
		/// </summary>
		private static ModuleHandle moduleHandle;

		static ConstructorFieldBinder()
		{
			if (typeof(MulticastDelegate) != null)
			{
				moduleHandle = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].ModuleHandle;
			}
		}

		public ConstructorFieldBinder()
		{
		}

		public static void BindDelegateFields(int typeToken, int methodToken, int genericTypeToken)
		{
			Type targetType;
			ConstructorInfo constructor;
			try
			{
				targetType = Type.GetTypeFromHandle(moduleHandle.ResolveTypeHandle(typeToken));
				// When genericTypeToken equals 0xFFFFFF, the constructor is resolved on its own.
				// Any other value is a type token whose handle supplies the generic context, as
				// for a constructor of a generic class.
				constructor = (ConstructorInfo)(genericTypeToken == (int)(0xFFFFFF) ? MethodBase.GetMethodFromHandle(moduleHandle.ResolveMethodHandle(methodToken)) : MethodBase.GetMethodFromHandle(moduleHandle.ResolveMethodHandle(methodToken), moduleHandle.ResolveTypeHandle(genericTypeToken)));
			}
			catch (Exception)
			{
				throw;
			}
			// Each non-public static field gets the same kind of wrapper. If a field's delegate
			// type does not match the emitted signature, CreateDelegate throws and the empty catch
			// below skips only that field.
			FieldInfo[] fields = targetType.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField);
			for (int i = 0; i < fields.Length; i++)
			{
				FieldInfo field = fields[i];
				try
				{
					Delegate boundDelegate;
					ParameterInfo[] parameters = constructor.GetParameters();
					int argumentCount = parameters.Length;
					Type[] argumentTypes = new Type[argumentCount];
					for (int j = 0; j < argumentCount; j++)
					{
						argumentTypes[j] = parameters[j].ParameterType;
					}
					// The wrapper takes exactly the constructor's parameters and returns its
					// declaring type. Owning it by targetType with visibility checks skipped lets
					// it reach non-public constructors.
					DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, constructor.DeclaringType, argumentTypes, targetType, true);
					ILGenerator il = dynamicMethod.GetILGenerator();
					// Arguments 0 to 3 have short load opcodes; from index 4 on, ldarg.s takes the
					// index as a byte. So for three parameters only ldarg.0, ldarg.1 and ldarg.2
					// are emitted.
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
					// newobj consumes the pushed arguments and leaves the new instance on the
					// stack for ret.
					il.Emit(OpCodes.Newobj, constructor);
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
