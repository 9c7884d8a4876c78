/*
 * Gives a set of empty value types their native class pointers by resolving each one as a nested
 * type of the _PrivateImplementationDetails_ native class. Each struct's static constructor first
 * reads the outer class's pointer from Il2CppClassPointerStore<_PrivateImplementationDetails_>. It
 * then passes that pointer and a nested-type name string to IL2CPP.GetIl2CppNestedType, and stores
 * the result in the Il2CppClassPointerStore slot for that struct. The only shared state is these
 * per-type pointer stores. This code reads the outer store but never writes it, so the outer
 * pointer has to be in place before any struct's static constructor runs, or the lookup has no
 * real parent. No struct declares fields or members beyond its static constructor.
 */
using System;
using System.Runtime.InteropServices;
using Il2CppInterop.Common.Attributes;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;
using Il2CppSystem;

public sealed partial class _PrivateImplementationDetails_ : Il2CppSystem.Object
{
    /// <summary>
    /// Represents the native nested type named __StaticArrayInitTypeSize=30. The text after the
    /// slash in the attribute's string is the same name the lookup below passes, so the two strings
    /// have to be edited together or they will name different types.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=30")]
    public struct ValueTypeNPrivateSealed13
    {
        /// <summary>
        /// Runs at most once per application domain, when the runtime first initialises this type.
        /// The lookup cost is paid a single time, and every later reader of the store sees the
        /// pointer written here.
        /// </summary>
        static ValueTypeNPrivateSealed13()
        {
            // Reads the parent pointer from the outer store at this exact moment. The nested name
            // is given without the outer class prefix because the outer class is already the first
            // argument, and it must match the native name character for character.
            Il2CppClassPointerStore<ValueTypeNPrivateSealed13>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=30");
        }
    }

    /// <summary>
    /// Follows the same pattern for the name ending in 32. The numeric suffix on the struct's own
    /// name grows by one per struct and has no link to the size in the native name, so only the
    /// string picks the type.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=32")]
    public struct ValueTypeNPrivateSealed14
    {
        static ValueTypeNPrivateSealed14()
        {
            // Reuses the outer pointer already held by the shared store. None of these
            // constructors re-resolves or overwrites it.
            Il2CppClassPointerStore<ValueTypeNPrivateSealed14>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=32");
        }
    }

    /// <summary>
    /// Maps to the native nested type ending in 36. The explicit layout with no fields means the
    /// managed struct holds none of the bytes its native name's size suggests.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=36")]
    public struct ValueTypeNPrivateSealed15
    {
        static ValueTypeNPrivateSealed15()
        {
            // The result is written only into this struct's own generic store slot, so lookups for
            // sibling structs cannot overwrite it.
            Il2CppClassPointerStore<ValueTypeNPrivateSealed15>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=36");
        }
    }

    /// <summary>
    /// Binds the nested type ending in 40. The lookup string here and the attribute string above
    /// must stay identical after the slash.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=40")]
    public struct ValueTypeNPrivateSealed16
    {
        static ValueTypeNPrivateSealed16()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed16>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=40");
        }
    }

    /// <summary>
    /// Binds the native type ending in 44. This struct is otherwise identical to its neighbours.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=44")]
    public struct ValueTypeNPrivateSealed17
    {
        static ValueTypeNPrivateSealed17()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed17>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=44");
        }
    }

    /// <summary>
    /// Binds the native type ending in 48. Only the struct name and the two name strings differ
    /// from the entries around it.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=48")]
    public struct ValueTypeNPrivateSealed18
    {
        static ValueTypeNPrivateSealed18()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed18>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=48");
        }
    }

    /// <summary>
    /// Binds the native type ending in 56. The sizes in these names are not evenly spaced, so a new
    /// entry's name cannot be derived from its position in the sequence.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=56")]
    public struct ValueTypeNPrivateSealed19
    {
        static ValueTypeNPrivateSealed19()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed19>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=56");
        }
    }

    /// <summary>
    /// Binds the native type ending in 64. The struct's suffix 20 and the size 64 come from
    /// separate sequences.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=64")]
    public struct ValueTypeNPrivateSealed20
    {
        static ValueTypeNPrivateSealed20()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed20>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=64");
        }
    }

    /// <summary>
    /// Binds the native type ending in 68.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=68")]
    public struct ValueTypeNPrivateSealed21
    {
        static ValueTypeNPrivateSealed21()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed21>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=68");
        }
    }

    /// <summary>
    /// Binds the native type ending in 72. Its pointer is resolved independently of the other
    /// structs, so initialisation order among them does not matter.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=72")]
    public struct ValueTypeNPrivateSealed22
    {
        static ValueTypeNPrivateSealed22()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed22>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=72");
        }
    }

    /// <summary>
    /// Binds the native type ending in 76.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=76")]
    public struct ValueTypeNPrivateSealed23
    {
        static ValueTypeNPrivateSealed23()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed23>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=76");
        }
    }

    /// <summary>
    /// Binds the native type ending in 80. Like every entry here, its only dependency is the outer
    /// class's stored pointer.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=80")]
    public struct ValueTypeNPrivateSealed24
    {
        static ValueTypeNPrivateSealed24()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed24>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=80");
        }
    }

    /// <summary>
    /// Binds the native type ending in 92. The sequence jumps from 80 to 92 here, with no entry for
    /// sizes in between.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=92")]
    public struct ValueTypeNPrivateSealed25
    {
        static ValueTypeNPrivateSealed25()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed25>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=92");
        }
    }

    /// <summary>
    /// Binds the native type ending in 96.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=96")]
    public struct ValueTypeNPrivateSealed26
    {
        static ValueTypeNPrivateSealed26()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed26>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=96");
        }
    }

    /// <summary>
    /// Binds the native type ending in 112.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=112")]
    public struct ValueTypeNPrivateSealed27
    {
        static ValueTypeNPrivateSealed27()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed27>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=112");
        }
    }

    /// <summary>
    /// Binds the native type ending in 116.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=116")]
    public struct ValueTypeNPrivateSealed28
    {
        static ValueTypeNPrivateSealed28()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed28>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=116");
        }
    }

    /// <summary>
    /// Binds the native type ending in 120.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=120")]
    public struct ValueTypeNPrivateSealed29
    {
        static ValueTypeNPrivateSealed29()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed29>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=120");
        }
    }

    /// <summary>
    /// Binds the native type ending in 124.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=124")]
    public struct ValueTypeNPrivateSealed30
    {
        static ValueTypeNPrivateSealed30()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed30>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=124");
        }
    }

    /// <summary>
    /// Binds the native type ending in 128. Each size appears only once in this file, so no two
    /// structs share a lookup string.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=128")]
    public struct ValueTypeNPrivateSealed31
    {
        static ValueTypeNPrivateSealed31()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed31>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=128");
        }
    }

    /// <summary>
    /// Binds the native type ending in 132.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=132")]
    public struct ValueTypeNPrivateSealed32
    {
        static ValueTypeNPrivateSealed32()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed32>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=132");
        }
    }

    /// <summary>
    /// Binds the native type ending in 160.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=160")]
    public struct ValueTypeNPrivateSealed33
    {
        static ValueTypeNPrivateSealed33()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed33>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=160");
        }
    }

    /// <summary>
    /// Binds the native type ending in 192.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=192")]
    public struct ValueTypeNPrivateSealed34
    {
        static ValueTypeNPrivateSealed34()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed34>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=192");
        }
    }

    /// <summary>
    /// Binds the native type ending in 216.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=216")]
    public struct ValueTypeNPrivateSealed35
    {
        static ValueTypeNPrivateSealed35()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed35>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=216");
        }
    }

    /// <summary>
    /// Binds the native type ending in 236.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=236")]
    public struct ValueTypeNPrivateSealed36
    {
        static ValueTypeNPrivateSealed36()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed36>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=236");
        }
    }

    /// <summary>
    /// Binds the native type ending in 256.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=256")]
    public struct ValueTypeNPrivateSealed37
    {
        static ValueTypeNPrivateSealed37()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed37>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=256");
        }
    }

    /// <summary>
    /// Binds the native type ending in 336.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=336")]
    public struct ValueTypeNPrivateSealed38
    {
        static ValueTypeNPrivateSealed38()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed38>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=336");
        }
    }

    /// <summary>
    /// Binds the native type ending in 384.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=384")]
    public struct ValueTypeNPrivateSealed39
    {
        static ValueTypeNPrivateSealed39()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed39>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=384");
        }
    }

    /// <summary>
    /// Binds the native type ending in 404.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=404")]
    public struct ValueTypeNPrivateSealed40
    {
        static ValueTypeNPrivateSealed40()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed40>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=404");
        }
    }

    /// <summary>
    /// Binds the native type ending in 428.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=428")]
    public struct ValueTypeNPrivateSealed41
    {
        static ValueTypeNPrivateSealed41()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed41>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=428");
        }
    }

    /// <summary>
    /// Binds the native type ending in 480.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=480")]
    public struct ValueTypeNPrivateSealed42
    {
        static ValueTypeNPrivateSealed42()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed42>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=480");
        }
    }

    /// <summary>
    /// Binds the native type ending in 496.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=496")]
    public struct ValueTypeNPrivateSealed43
    {
        static ValueTypeNPrivateSealed43()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed43>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=496");
        }
    }

    /// <summary>
    /// Binds the native type ending in 511. This is the only odd size in the file, and it sits next
    /// to 512. Each is a separate native type, so their strings must not be swapped.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=511")]
    public struct ValueTypeNPrivateSealed44
    {
        static ValueTypeNPrivateSealed44()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed44>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=511");
        }
    }

    /// <summary>
    /// Binds the native type ending in 512, which is distinct from the 511 entry just above.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=512")]
    public struct ValueTypeNPrivateSealed45
    {
        static ValueTypeNPrivateSealed45()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed45>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=512");
        }
    }

    /// <summary>
    /// Binds the native type ending in 544.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=544")]
    public struct ValueTypeNPrivateSealed46
    {
        static ValueTypeNPrivateSealed46()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed46>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=544");
        }
    }

    /// <summary>
    /// Binds the native type ending in 576.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=576")]
    public struct ValueTypeNPrivateSealed47
    {
        static ValueTypeNPrivateSealed47()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed47>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=576");
        }
    }

    /// <summary>
    /// Binds the native type ending in 604.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=604")]
    public struct ValueTypeNPrivateSealed48
    {
        static ValueTypeNPrivateSealed48()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed48>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=604");
        }
    }

    /// <summary>
    /// Binds the native type ending in 632.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=632")]
    public struct ValueTypeNPrivateSealed49
    {
        static ValueTypeNPrivateSealed49()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed49>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=632");
        }
    }

    /// <summary>
    /// Binds the native type ending in 640.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=640")]
    public struct ValueTypeNPrivateSealed50
    {
        static ValueTypeNPrivateSealed50()
        {
            Il2CppClassPointerStore<ValueTypeNPrivateSealed50>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=640");
        }
    }

    /// <summary>
    /// Binds the native type ending in 740, the largest size in the file. A new entry follows the
    /// same three parts: the attribute string, the struct, and a static constructor that writes its
    /// own store slot.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    [ObfuscatedName("<PrivateImplementationDetails>/__StaticArrayInitTypeSize=740")]
    public struct ValueTypeNPrivateSealed51
    {
        static ValueTypeNPrivateSealed51()
        {
            // Like every constructor above, this one only assigns the store. Whatever the lookup
            // returns, including a zero pointer if no nested type by this name exists, is written
            // as is without being checked.
            Il2CppClassPointerStore<ValueTypeNPrivateSealed51>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=740");
        }
    }
}
