#!/usr/bin/env python3
"""Reads a trx file of dotnet test: prints 'N passed, N failed', or with --failed-filter the
dotnet test filter that selects the failed tests."""
import sys
import xml.etree.ElementTree as ET

ns = {"t": "http://microsoft.com/schemas/VisualStudio/TeamTest/2010"}
results = ET.parse(sys.argv[1]).getroot().findall(".//t:UnitTestResult", ns)
failed = [r.get("testName") for r in results if r.get("outcome") == "Failed"]
if "--failed-filter" in sys.argv:
    print("|".join("FullyQualifiedName=" + name for name in failed))
else:
    print(f"{len(results) - len(failed)} passed, {len(failed)} failed")
