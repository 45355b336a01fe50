# Runs once when the Interpreter starts: the Revit objects under plain names, and the Revit namespaces.
import clr

from Autodesk.Revit.DB import *
from Autodesk.Revit.UI import *

app = __revit_app__
uiapp = __revit_ui_app__
doc = __revit_doc__
uidoc = __revit_ui_doc__
