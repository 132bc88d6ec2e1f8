#!/usr/bin/env python3
"""Builds Resource.designer.cs for the Android app from Resources/, as Xamarin.Android's build did.

Copies Resources/ into a work folder with the file names lower-cased (folder names kept; references to
file-based resources in the XML lower-cased with them), runs Debian's aapt over the copy with
--output-text-symbols, and turns its R.txt into a C# class SelmeTia.Droid.Resource with Xamarin's nested
names (Id, Layout, String, ...) and const ints, the names back in the code's case.

    python3 generate_resources.py --output obj/Resource.designer.cs
        [--resources Resources] [--manifest Properties/AndroidManifest.xml] [--work obj/aapt]
        [--namespace SelmeTia.Droid] [--framework /usr/share/android-framework-res/framework-res.apk]

aapt's errors and warnings are printed in MSBuild's format (file(line): error AAPT: ...), with the
paths of the original files; any error ends the script with exit code 1.
"""

import argparse
import os
import re
import shutil
import subprocess
import sys

HERE = os.path.dirname(os.path.abspath(__file__))

# aapt's resource types -> Xamarin's nested class names.
CLASS_NAMES = {
    "id": "Id",
    "layout": "Layout",
    "string": "String",
    "drawable": "Drawable",
    "color": "Color",
    "dimen": "Dimension",
    "menu": "Menu",
    "mipmap": "Mipmap",
    "style": "Style",
    "array": "Array",
    "anim": "Animation",
    "animator": "Animator",
    "raw": "Raw",
    "plurals": "Plurals",
    "xml": "Xml",
    "attr": "Attribute",
    "bool": "Boolean",
    "integer": "Integer",
    "font": "Font",
    "interpolator": "Interpolator",
    "transition": "Transition",
}

CSHARP_KEYWORDS = set("""abstract as base bool break byte case catch char checked class const continue decimal default
delegate do double else enum event explicit extern false finally fixed float for foreach goto if implicit in int interface
internal is lock long namespace new null object operator out override params private protected public readonly ref return
sbyte sealed short sizeof stackalloc static string struct switch this throw true try typeof uint ulong unchecked unsafe
ushort using virtual void volatile while""".split())

# A reference to a resource of this app in XML: @type/name or @+type/name (not @android:type/name).
REFERENCE = re.compile(r"@(\+?)([a-z]+)/([A-Za-z0-9_]+)")
AAPT_MESSAGE = re.compile(r"^(.*?):(\d+): (error|warning): ?(.*)$")


def fail(message):
    print(f"generate_resources.py: error AAPT: {message}")
    sys.exit(1)


def resource_name(file_name):
    """The resource name of a file: its name up to the first dot (Foo.9.png -> Foo)."""
    return file_name.split(".", 1)[0]


def copy_lowercased(resources, copy):
    """Copies resources/ to copy/ with lower-cased file names.

    Returns ({type: {lower name: original name}} for the file-based resources, {copy path: original path}).
    """
    if not os.path.isdir(resources):
        fail(f"no resource folder {resources}")
    if os.path.isdir(copy):
        shutil.rmtree(copy)
    os.makedirs(copy)

    file_names = {}
    origins = {}
    xml_files = []
    for folder in sorted(os.listdir(resources)):
        source_folder = os.path.join(resources, folder)
        if folder.startswith(".") or not os.path.isdir(source_folder):
            continue
        res_type = folder.split("-", 1)[0]
        target_folder = os.path.join(copy, folder)
        os.makedirs(target_folder)
        for file_name in sorted(os.listdir(source_folder)):
            source = os.path.join(source_folder, file_name)
            if file_name.startswith(".") or not os.path.isfile(source):
                continue
            target = os.path.join(target_folder, file_name.lower())
            if target in origins:
                fail(f"{source} and {origins[target]} differ only in case")
            origins[target] = source
            shutil.copyfile(source, target)
            if file_name.lower().endswith(".xml"):
                xml_files.append(target)
            if res_type != "values":
                name = resource_name(file_name)
                known = file_names.setdefault(res_type, {})
                if known.get(name.lower(), name) != name:
                    fail(f"{res_type}/{name} and {res_type}/{known[name.lower()]} differ only in case")
                known[name.lower()] = name

    # References to file-based resources follow their files' new names.
    lowered = {t: {original: lower for lower, original in names.items()} for t, names in file_names.items()}

    def lower_reference(match):
        plus, res_type, name = match.groups()
        new_name = lowered.get(res_type, {}).get(name)
        if new_name is None:
            return match.group(0)
        return f"@{plus}{res_type}/{new_name}"

    for path in xml_files:
        with open(path, encoding="utf-8") as f:
            text = f.read()
        new_text = REFERENCE.sub(lower_reference, text)
        if new_text != text:
            with open(path, "w", encoding="utf-8") as f:
                f.write(new_text)

    return file_names, origins


def run_aapt(copy, manifest, out, framework, origins):
    if os.path.isdir(out):
        shutil.rmtree(out)
    os.makedirs(out)
    command = ["aapt", "package", "-f", "-m", "-J", out, "-S", copy, "-M", manifest, "-I", framework,
               "--output-text-symbols", out]
    try:
        result = subprocess.run(command, capture_output=True, text=True)
    except FileNotFoundError:
        fail("aapt is not installed (Debian packages aapt and android-framework-res)")

    copy_prefix = os.path.abspath(copy) + os.sep
    errors = 0
    for line in (result.stdout + result.stderr).splitlines():
        line = line.strip()
        if not line:
            continue
        match = AAPT_MESSAGE.match(line)
        if match:
            path, number, kind, message = match.groups()
            full = os.path.abspath(path)
            origin = origins.get(full) or (full.replace(copy_prefix, "", 1) if full.startswith(copy_prefix) else path)
            message = message.removeprefix("Error: ")
            print(f"{origin}({number}): {kind} AAPT: {message}")
            errors += kind == "error"
        elif line.startswith("ERROR") or "error" in line.lower():
            print(f"generate_resources.py: error AAPT: {line}")
            errors += 1
        else:
            print(f"aapt: {line}")
    if result.returncode != 0 or errors:
        if not errors:
            print(f"generate_resources.py: error AAPT: aapt exited with code {result.returncode}")
        sys.exit(1)

    symbols = os.path.join(out, "R.txt")
    if not os.path.isfile(symbols):
        fail(f"aapt wrote no {symbols}")
    return symbols


def read_symbols(symbols, file_names):
    """R.txt -> {class name: {name: value}}, the names of file-based resources in their files' case."""
    classes = {}
    with open(symbols, encoding="utf-8") as f:
        for line in f:
            parts = line.split()
            if len(parts) != 4 or parts[0] != "int" or parts[1] == "styleable":
                continue
            _, res_type, name, value = parts
            name = file_names.get(res_type, {}).get(name, name)
            class_name = CLASS_NAMES.get(res_type, res_type[:1].upper() + res_type[1:])
            classes.setdefault(class_name, {})[name] = value
    return classes


def write_designer(classes, namespace, output):
    lines = [
        "// <auto-generated>",
        "// Generated by SelmeTia.Droid/generate_resources.py from Resources/ (aapt's R.txt). Do not edit.",
        "// </auto-generated>",
        "",
        f"namespace {namespace}",
        "{",
        "    public partial class Resource",
        "    {",
    ]
    first = True
    for class_name in sorted(classes, key=str):
        if not first:
            lines.append("")
        first = False
        lines.append(f"        public partial class {class_name}")
        lines.append("        {")
        for name, value in sorted(classes[class_name].items()):
            identifier = "@" + name if name in CSHARP_KEYWORDS else name
            lines.append(f"            public const int {identifier} = {value};")
        lines.append("        }")
    lines += ["    }", "}", ""]

    os.makedirs(os.path.dirname(os.path.abspath(output)), exist_ok=True)
    with open(output, "w", encoding="utf-8", newline="\n") as f:
        f.write("\n".join(lines))


def main():
    parser = argparse.ArgumentParser(description="Resource.designer.cs from Resources/ through aapt.")
    parser.add_argument("--output", required=True, help="the C# file to write")
    parser.add_argument("--resources", default=os.path.join(HERE, "Resources"))
    parser.add_argument("--manifest", default=os.path.join(HERE, "Properties", "AndroidManifest.xml"))
    parser.add_argument("--work", default=os.path.join(HERE, "obj", "aapt"), help="folder for the copy and R.txt")
    parser.add_argument("--namespace", default="SelmeTia.Droid")
    parser.add_argument("--framework", default="/usr/share/android-framework-res/framework-res.apk")
    args = parser.parse_args()

    if not os.path.isfile(args.framework):
        fail(f"no {args.framework} (Debian package android-framework-res)")
    if not os.path.isfile(args.manifest):
        fail(f"no manifest {args.manifest}")
    if os.path.basename(args.manifest) != "AndroidManifest.xml":
        fail("aapt reads the manifest only under the name AndroidManifest.xml")

    copy = os.path.join(os.path.abspath(args.work), "res")
    file_names, origins = copy_lowercased(args.resources, copy)
    symbols = run_aapt(copy, args.manifest, os.path.join(os.path.abspath(args.work), "out"), args.framework, origins)
    classes = read_symbols(symbols, file_names)
    write_designer(classes, args.namespace, args.output)
    count = sum(len(names) for names in classes.values())
    print(f"generate_resources.py: {count} resources -> {args.output}")


if __name__ == "__main__":
    main()
