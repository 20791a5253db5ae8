#!/bin/sh
# Builds the SIL target application vpu.c into OUTDIR/vpu.so and writes its symbol table OUTDIR/vpu.xml:
# sections from objdump -h, symbols from nm -D (offsets from the load address), in the format SymbolTable.Import reads.
set -e
out=${1:?usage: build-target.sh OUTDIR}
mkdir -p "$out"
gcc -shared -fPIC -O1 -o "$out/vpu.so" "$(dirname "$0")/vpu.c"
{
   echo '<ddObj name="Build" kind="Build">'
   echo ' <ddObj name="Sections" kind="Sections">'
   objdump -h "$out/vpu.so" | awk '$2 == ".text" || $2 == ".data" || $2 == ".bss" {
      printf "  <ddObj name=\"%s\" kind=\"Section\"><ddProperty name=\"Address\" type=\"Value\">0x%s</ddProperty>", $2, $4
      printf "<ddProperty name=\"Length\" type=\"Value\">0x%s</ddProperty></ddObj>\n", $3 }'
   echo ' </ddObj>'
   echo ' <ddObj name="Symbols" kind="Symbols">'
   nm -D --defined-only "$out/vpu.so" | awk '
      { section = $2 ~ /[Tt]/ ? ".text" : $2 ~ /[Bb]/ ? ".bss" : ".data"
        group = section == ".text" ? "Functions" : "Variables"
        symbols[group] = symbols[group] sprintf("   <ddObj name=\"%s\" kind=\"Symbol\"><ddProperty name=\"Address\" type=\"Value\">%s</ddProperty><ddProperty name=\"Section\" type=\"Value\">%s</ddProperty><ddProperty name=\"AddressKind\" type=\"Value\">Default</ddProperty></ddObj>\n", $3, $1, section) }
      END { for (group in symbols) printf "  <ddObj name=\"%s\" kind=\"SymbolGroup\">\n%s  </ddObj>\n", group, symbols[group] }'
   echo ' </ddObj>'
   echo '</ddObj>'
} > "$out/vpu.xml"
