"""Stand-in default IQM script: scores an 8-bit binary PGM tile from 0 (flat) to 1 (sharp black and white pattern)
by the mean difference of neighbouring pixels, appends the tile's name and its score to graf.cvs in the tile's
folder and prints the score."""
import os
import sys

tile = sys.argv[1]
with open(tile, "rb") as f:
    data = f.read()
magic, width, height, maxval = data.split(None, 4)[:4]
if magic != b"P5" or int(maxval) != 255:
    sys.exit("Not an 8-bit binary PGM tile: " + tile)
width, height = int(width), int(height)
pixels = data[-width * height:]
difference = sum(abs(pixels[i] - pixels[i + 1]) for i in range(len(pixels) - 1) if (i + 1) % width)
score = difference / (255 * height * max(width - 1, 1))
with open(os.path.join(os.path.dirname(os.path.abspath(tile)), "graf.cvs"), "a") as f:
    f.write("%s,%.4f\n" % (os.path.basename(tile), score))
print("%.4f" % score)
