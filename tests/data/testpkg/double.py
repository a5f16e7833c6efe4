# Transformer script of the test package: reads the result scenario's rows of testpkg_Numbers
# from the library and hands them back through the transfer folder with Doubled = 2 * Value.
import csv
import os
import sqlite3

library = os.environ["SSIM_LIBRARY_FILEPATH"]
scenario_id = int(os.environ["SSIM_SCENARIO_ID"])
transfer = os.environ["SSIM_TRANSFER_DIRECTORY"]

con = sqlite3.connect(library, timeout=30)
rows = con.execute("SELECT Value FROM testpkg_Numbers WHERE ScenarioId = ? ORDER BY NumbersId", (scenario_id,)).fetchall()
con.close()

print("ssim-task-log=Doubling %d values" % len(rows), flush=True)
print("ssim-task-start=%d" % len(rows), flush=True)

# A CSV with no data rows is refused by the import, so nothing is written for an empty sheet.
if rows:
    with open(os.path.join(transfer, "testpkg_Numbers.csv"), "w", newline="") as f:
        writer = csv.writer(f)
        writer.writerow(["Value", "Doubled"])
        for (value,) in rows:
            writer.writerow(["", ""] if value is None else [value, value * 2])
            print("ssim-task-step=1", flush=True)

print("ssim-task-end=True", flush=True)
