/*
 * Stand-in for the native Albion CAD engine (also called Syvenia), which is not part of this
 * project. It keeps drawings, layers, entities, selections, commands and the registered command
 * names in one low-memory arena and answers from them, so that the managed parts can run.
 * Layouts follow the managed declarations (Welvavio/src/Native.cs) and the fixed offsets the
 * managed code reads.
 */
#define _GNU_SOURCE
#include <math.h>
#include <png.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>

/* ---- Memory: one arena below 2 GB, so pointers fit the managed code's 32-bit slots. ---- */

#define ARENA_BASE ((void *)0x10000000)
#define ARENA_SIZE (256u << 20)
#define BUCKETS 28

typedef struct Block { struct Block *next; } Block;

static char *arena, *arena_top;
static Block *free_lists[BUCKETS];
static pthread_mutex_t arena_lock = PTHREAD_MUTEX_INITIALIZER;

/* Each block is a power of two; its bucket sits in the 16 bytes before the caller's memory. */
static void *arena_alloc(size_t size)
{
	int bucket = 4;
	while (((size_t)1 << bucket) < size + 16)
		bucket++;
	pthread_mutex_lock(&arena_lock);
	if (!arena) {
		arena = mmap(ARENA_BASE, ARENA_SIZE, PROT_READ | PROT_WRITE,
			MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
		if (arena == MAP_FAILED) {
			perror("albion: arena");
			abort();
		}
		arena_top = arena;
	}
	char *block = (char *)free_lists[bucket];
	if (block)
		free_lists[bucket] = ((Block *)block)->next;
	else {
		if (arena_top + ((size_t)1 << bucket) > arena + ARENA_SIZE) {
			pthread_mutex_unlock(&arena_lock);
			return NULL;
		}
		block = arena_top;
		arena_top += (size_t)1 << bucket;
	}
	pthread_mutex_unlock(&arena_lock);
	*(int *)block = bucket;
	memset(block + 16, 0, ((size_t)1 << bucket) - 16);
	return block + 16;
}

static void arena_free(void *p)
{
	if (!p)
		return;
	char *block = (char *)p - 16;
	int bucket = *(int *)block;
	pthread_mutex_lock(&arena_lock);
	((Block *)block)->next = free_lists[bucket];
	free_lists[bucket] = (Block *)block;
	pthread_mutex_unlock(&arena_lock);
}

void *new(unsigned int size) { return arena_alloc(size); }
void delete(void *p) { arena_free(p); }
void *AllocateMemory(unsigned int size) { return arena_alloc(size); }
void *AllocateObject(unsigned int size) { return arena_alloc(size); }
void *AllocateArray(unsigned int size) { return arena_alloc(size); }
void FreeMemory(void *p) { arena_free(p); }
void ReleaseMemory(void *p) { arena_free(p); }
void FreeBuffer(void *p) { arena_free(p); }

static char *arena_strdup(const char *s)
{
	char *copy = arena_alloc(strlen(s) + 1);
	strcpy(copy, s);
	return copy;
}

/* Growable arrays of pointers. */
typedef struct { int Count, Capacity; void **Items; } PtrList;

static void list_add(PtrList *list, void *item)
{
	if (list->Count == list->Capacity) {
		int capacity = list->Capacity ? list->Capacity * 2 : 8;
		void **items = arena_alloc(capacity * sizeof(void *));
		if (list->Count)
			memcpy(items, list->Items, list->Count * sizeof(void *));
		arena_free(list->Items);
		list->Items = items;
		list->Capacity = capacity;
	}
	list->Items[list->Count++] = item;
}

static int list_index(PtrList *list, void *item)
{
	for (int n = 0; n < list->Count; n++)
		if (list->Items[n] == item)
			return n;
	return -1;
}

static int list_remove(PtrList *list, void *item)
{
	int n = list_index(list, item);
	if (n < 0)
		return 0;
	memmove(list->Items + n, list->Items + n + 1, (list->Count - n - 1) * sizeof(void *));
	list->Count--;
	return 1;
}

/* ---- Value types ---- */

typedef struct { double x, y, z; } AbPoint3D;
typedef struct { short Index; unsigned int RgbaValue; } AbColor;
typedef struct { short Value; } AbLineType;
typedef struct { float Value; } AbLineWidth;
typedef struct { double x1, y1, z1, x2, y2, z2; } AbBounds3D;
typedef struct { int Buffer, Length, Capacity; } XStringA;
typedef XStringA XStringW;
typedef struct { long long Value; } Date;
typedef struct { unsigned int dwLowDateTime, dwHighDateTime; } FILETIME;

AbColor *ConstructColor(AbColor *c, int index, unsigned int rgba)
{
	c->Index = (short)index;
	c->RgbaValue = rgba;
	return c;
}

AbColor *AssignColor(AbColor *c, AbColor *from)
{
	*c = *from;
	return c;
}

/* RGBA is packed with red in the low byte and alpha in the high byte. */
static unsigned int rgba(unsigned r, unsigned g, unsigned b) { return 0xFF000000u | b << 16 | g << 8 | r; }

unsigned int GetColorRgba(AbColor *c)
{
	static const unsigned char primaries[8][3] = {
		{0, 0, 0}, {255, 0, 0}, {255, 255, 0}, {0, 255, 0},
		{0, 255, 255}, {0, 0, 255}, {255, 0, 255}, {255, 255, 255}};
	int index = c->Index;
	if (index == -1 || index == -2)
		return c->RgbaValue;
	if (index < 0)
		return 0;
	if (index < 8)
		return rgba(primaries[index][0], primaries[index][1], primaries[index][2]);
	if (index >= 250 && index <= 254) {
		unsigned grey = 51 * (index - 249);
		return rgba(grey, grey, grey);
	}
	if (index == 255)
		return rgba(255, 255, 255);
	/* Other entries run through the hues in steps of ten, shading within each step. */
	unsigned hue = (index - 10) / 10 % 24, shade = 255 - (index % 10) * 20;
	unsigned sector = hue / 4, t = hue % 4 * 64;
	unsigned r = 0, g = 0, b = 0;
	switch (sector) {
	case 0: r = 255; g = t; break;
	case 1: r = 255 - t; g = 255; break;
	case 2: g = 255; b = t; break;
	case 3: g = 255 - t; b = 255; break;
	case 4: r = t; b = 255; break;
	default: r = 255; b = 255 - t; break;
	}
	return rgba(r * shade / 255, g * shade / 255, b * shade / 255);
}

AbLineType *ConstructLineType(AbLineType *lt, short value)
{
	lt->Value = value;
	return lt;
}

AbLineWidth *ConstructLineWidth(AbLineWidth *lw, float value)
{
	lw->Value = value;
	return lw;
}

AbBounds3D *ConstructBounds3D(AbBounds3D *b, double x1, double y1, double z1, double x2, double y2, double z2)
{
	b->x1 = x1; b->y1 = y1; b->z1 = z1;
	b->x2 = x2; b->y2 = y2; b->z2 = z2;
	return b;
}

/* Grows the box to take in the point. */
static void bounds_fit(AbBounds3D *b, double x, double y, double z)
{
	ConstructBounds3D(b, fmin(b->x1, x), fmin(b->y1, y), fmin(b->z1, z), fmax(b->x2, x), fmax(b->y2, y), fmax(b->z2, z));
}

/* A Date holds seconds since 1970-01-01 UTC; a file time counts 100 ns from 1601-01-01. */
Date *ConstructDate(Date *date, long long value)
{
	date->Value = value;
	return date;
}

FILETIME *DateToFileTime(Date *date, FILETIME *time)
{
	unsigned long long ticks = (unsigned long long)(date->Value + 11644473600LL) * 10000000ULL;
	time->dwLowDateTime = (unsigned int)ticks;
	time->dwHighDateTime = (unsigned int)(ticks >> 32);
	return time;
}

/* ---- Entities ---- */

enum { KIND_POINT = 1, KIND_LINE, KIND_CIRCLE, KIND_ARC, KIND_POLYLINE, KIND_POLYGON, KIND_HATCH, KIND_ARROW, KIND_TEXT };

typedef struct AbDrawing AbDrawing;
typedef struct { int Kind; AbColor Color; } AbEntity;
typedef struct { AbEntity Entity; AbLineType LineType; AbLineWidth LineWidth; } AbLineEntity;
typedef struct { AbLineEntity Line; } AbFilledEntity;
typedef struct { AbEntity Entity; AbPoint3D Location; } AbPointEnt;
typedef struct { AbLineEntity Line; AbPoint3D P1, P2; } AbLine;
typedef struct { AbFilledEntity Filled; AbPoint3D Center; double Radius; } AbCircle;
typedef struct { AbLineEntity Line; AbPoint3D Center; double Radius; float StartAngle, EndAngle; } AbArc;
typedef struct { AbLineEntity Line; int Closed, Count; AbPoint3D *Points; } AbPolyline;
typedef struct { AbFilledEntity Filled; int Count; AbPoint3D *Points; } AbPolygon;
typedef struct { AbFilledEntity Filled; AbDrawing *Drawing; } AbHatch;
typedef struct { AbPolyline Polyline; } AbArrow;
typedef struct { AbEntity Entity; AbPoint3D Origin; double Height; float Angle, Scale; int MultiLine, GeometryValid; } AbText;

/* New entities start empty, coloured by layer; line entities continuous and thin. */
static void *construct_entity(void *ent, size_t size, int kind)
{
	AbEntity *e = ent;
	memset(ent, 0, size);
	e->Kind = kind;
	e->Color.Index = -3;
	return ent;
}

static void *construct_line_entity(void *ent, size_t size, int kind)
{
	AbLineEntity *le = construct_entity(ent, size, kind);
	le->LineType.Value = -1;
	return ent;
}

AbLine *ConstructLine(AbLine *line) { return construct_line_entity(line, sizeof(*line), KIND_LINE); }
void DestroyLine(AbLine *line) { (void)line; }
AbPointEnt *ConstructPointEnt(AbPointEnt *pt) { return construct_entity(pt, sizeof(*pt), KIND_POINT); }
AbCircle *ConstructCircle(AbCircle *circle) { return construct_line_entity(circle, sizeof(*circle), KIND_CIRCLE); }
AbArc *ConstructArc(AbArc *arc) { return construct_line_entity(arc, sizeof(*arc), KIND_ARC); }
AbPolyline *ConstructPolyline(AbPolyline *poly) { return construct_line_entity(poly, sizeof(*poly), KIND_POLYLINE); }
AbPolygon *ConstructPolygon(AbPolygon *poly) { return construct_line_entity(poly, sizeof(*poly), KIND_POLYGON); }
AbArrow *ConstructArrow(AbArrow *arrow) { return construct_line_entity(arrow, sizeof(*arrow), KIND_ARROW); }
AbText *ConstructText(AbText *text) { return construct_entity(text, sizeof(*text), KIND_TEXT); }

AbHatch *ConstructHatch(AbHatch *hatch, AbDrawing *drawing)
{
	construct_line_entity(hatch, sizeof(*hatch), KIND_HATCH);
	hatch->Drawing = drawing;
	return hatch;
}

void SetCircleRadius(AbCircle *circle, double radius) { circle->Radius = radius; }
double GetArcRadius(AbArc *arc) { return arc->Radius; }
void SetArcRadius(AbArc *arc, double radius) { arc->Radius = radius; }
float GetArcStartAngle(AbArc *arc) { return arc->StartAngle; }
void SetArcStartAngle(AbArc *arc, float angle) { arc->StartAngle = angle; }
float GetArcEndAngle(AbArc *arc) { return arc->EndAngle; }
void SetArcEndAngle(AbArc *arc, float angle) { arc->EndAngle = angle; }

unsigned char IsPolylineClosed(AbPolyline *poly) { return (unsigned char)poly->Closed; }
void SetPolylineClosed(AbPolyline *poly, int closed) { poly->Closed = closed != 0; }

/* The points live in one arena buffer, grown by one for each vertex added. */
void AddPolylineVertex(AbPolyline *poly, AbPoint3D *pt)
{
	AbPoint3D *points = arena_alloc((poly->Count + 1) * sizeof(AbPoint3D));
	if (poly->Count)
		memcpy(points, poly->Points, poly->Count * sizeof(AbPoint3D));
	points[poly->Count++] = *pt;
	arena_free(poly->Points);
	poly->Points = points;
}

/* Deletes the points from start to end, both included; a range outside the points deletes none. */
void DeletePolylinePoints(AbPolyline *poly, int start, int end)
{
	if (start < 0 || end >= poly->Count || start > end)
		return;
	memmove(poly->Points + start, poly->Points + end + 1, (poly->Count - end - 1) * sizeof(AbPoint3D));
	poly->Count -= end - start + 1;
}

void ReversePolyline(AbPolyline *poly)
{
	for (int a = 0, b = poly->Count - 1; a < b; a++, b--) {
		AbPoint3D pt = poly->Points[a];
		poly->Points[a] = poly->Points[b];
		poly->Points[b] = pt;
	}
}

void SetTextHeight(AbText *text, double height) { text->Height = height; }
float GetTextAngle(AbText *text) { return text->Angle; }
void SetTextAngle(AbText *text, float angle) { text->Angle = angle; }
unsigned char IsTextMultiLine(AbText *text) { return (unsigned char)text->MultiLine; }
void SetTextMultiLine(AbText *text, int multiLine) { text->MultiLine = multiLine != 0; }

AbBounds3D *GetEntityBounds(AbEntity *ent, AbBounds3D *b)
{
	ConstructBounds3D(b, 0, 0, 0, 0, 0, 0);
	if (ent->Kind == KIND_LINE) {
		AbLine *l = (AbLine *)ent;
		ConstructBounds3D(b, l->P1.x, l->P1.y, l->P1.z, l->P1.x, l->P1.y, l->P1.z);
		bounds_fit(b, l->P2.x, l->P2.y, l->P2.z);
	}
	return b;
}

/* A polyline (an arrow is one) owns its points. */
void AbEntityDelete(AbEntity *ent)
{
	if (ent->Kind == KIND_POLYLINE || ent->Kind == KIND_ARROW)
		arena_free(((AbPolyline *)ent)->Points);
	arena_free(ent);
}

/* ---- Tables and layers ---- */

typedef struct { int TableIndex; } AbTableRecord;
typedef struct { PtrList Records; } AbTable;
typedef struct { AbTable Table; } AbLayerTable;
typedef struct { AbTable Table; } AbTextStyleTable;
typedef struct { AbTableRecord Record; AbDrawing *Drawing; char *Name; int Visible, Locked, Frozen, LoadedFrozen; } AbLayer;
typedef struct { AbTableRecord Record; char *Name; } AbTextStyleRecord;

static void table_add(AbTable *table, AbTableRecord *rec)
{
	rec->TableIndex = table->Records.Count;
	list_add(&table->Records, rec);
}

int GetTableRecordCount(AbTable *table) { return table->Records.Count; }

AbTableRecord *GetTableRecord(AbTable *table, int index)
{
	return index >= 0 && index < table->Records.Count ? table->Records.Items[index] : NULL;
}

/* Records after the deleted one move up, so each keeps its index in the table. */
unsigned char DeleteTableRecord(AbTable *table, AbTableRecord *rec)
{
	if (!list_remove(&table->Records, rec))
		return 0;
	for (int n = 0; n < table->Records.Count; n++)
		((AbTableRecord *)table->Records.Items[n])->TableIndex = n;
	return 1;
}

unsigned char IsLayerVisible(AbLayer *layer) { return (unsigned char)layer->Visible; }
void SetLayerVisible(AbLayer *layer, int visible) { layer->Visible = visible != 0; }
unsigned char IsLayerLocked(AbLayer *layer) { return (unsigned char)layer->Locked; }
void SetLayerLocked(AbLayer *layer, int locked) { layer->Locked = locked != 0; }

/* ---- Selections, commands and drawings ---- */

typedef struct { AbDrawing *Drawing; PtrList Entities; } AbSelection;

typedef struct AbCommand {
	AbDrawing *PredecessorDrawing;
	int FinishRequested, ExplicitInputRequired;
	void *PredecessorCommand;
	int Cancelled, Kind;
} AbCommand;

enum { COMMAND_MANAGED = 1, COMMAND_GETPOINT };

typedef struct { AbCommand Command; AbPoint3D PtWorld; char *Prompt; } AbComGetPoint;

/* The processor's commands, the innermost running one last. */
typedef struct { AbDrawing *Drawing; PtrList Commands; void *Viewport; } AbCommandProcessor;

struct AbDrawing {
	AbLayerTable Layers;                 /* 0 */
	AbTextStyleTable TextStyles;         /* 16 */
	AbLayer *CurrentLayer;               /* 32 */
	PtrList Entities;                    /* 40 */
	PtrList EntityLayers;                /* 56: each entity's layer, at its index */
	AbBounds3D Invalid;                  /* 72 */
	char pad0[208 - 120];
	AbSelection Selection;               /* 208 */
	char pad1[352 - 208 - sizeof(AbSelection)];
	char NameCache[424 - 352];           /* 352 */
	AbCommandProcessor Processor;        /* 424 */
	char pad2[1992 - 424 - sizeof(AbCommandProcessor)];
	long long DrawingId;                 /* 1992 */
};

_Static_assert(offsetof(AbDrawing, Selection) == 208, "selection at +208");
_Static_assert(offsetof(AbDrawing, NameCache) == 352, "name cache at +352");
_Static_assert(offsetof(AbDrawing, Processor) == 424, "processor at +424");
_Static_assert(offsetof(AbDrawing, DrawingId) == 1992, "drawing id at +1992");
_Static_assert(sizeof(AbDrawing) <= 2000, "drawing fits the managed size");
_Static_assert(sizeof(AbCommand) <= 108, "command wrapper handle at +108");

static long long next_drawing_id = 1;

static AbLayer *new_layer(AbDrawing *drawing, const char *name)
{
	AbLayer *layer = arena_alloc(sizeof(AbLayer));
	layer->Drawing = drawing;
	layer->Name = arena_strdup(name);
	layer->Visible = 1;
	table_add(&drawing->Layers.Table, &layer->Record);
	return layer;
}

AbSelection *ConstructSelection(AbSelection *sel, AbDrawing *drawing)
{
	memset(sel, 0, sizeof(*sel));
	sel->Drawing = drawing;
	return sel;
}

void DestroySelection(AbSelection *sel)
{
	arena_free(sel->Entities.Items);
	memset(&sel->Entities, 0, sizeof(sel->Entities));
}

int GetSelectionCount(AbSelection *sel) { return sel->Entities.Count; }

AbEntity *GetSelectedEntity(AbSelection *sel, int index)
{
	return index >= 0 && index < sel->Entities.Count ? sel->Entities.Items[index] : NULL;
}

void AddToSelection(AbSelection *sel, AbEntity *ent)
{
	if (list_index(&sel->Entities, ent) < 0)
		list_add(&sel->Entities, ent);
}

AbDrawing *ConstructDrawing(AbDrawing *drawing)
{
	memset(drawing, 0, sizeof(*drawing));
	drawing->CurrentLayer = new_layer(drawing, "0");
	/* Like a CAD drawing, a new one has the "Standard" text style. */
	AbTextStyleRecord *style = arena_alloc(sizeof(AbTextStyleRecord));
	style->Name = arena_strdup("Standard");
	table_add(&drawing->TextStyles.Table, &style->Record);
	ConstructSelection(&drawing->Selection, drawing);
	drawing->Processor.Drawing = drawing;
	drawing->DrawingId = __atomic_fetch_add(&next_drawing_id, 1, __ATOMIC_SEQ_CST);
	return drawing;
}

void DestroyDrawing(AbDrawing *drawing)
{
	for (int n = 0; n < drawing->Entities.Count; n++)
		AbEntityDelete(drawing->Entities.Items[n]);
	for (int n = 0; n < drawing->Layers.Table.Records.Count; n++) {
		AbLayer *layer = drawing->Layers.Table.Records.Items[n];
		arena_free(layer->Name);
		arena_free(layer);
	}
	for (int n = 0; n < drawing->TextStyles.Table.Records.Count; n++) {
		AbTextStyleRecord *style = drawing->TextStyles.Table.Records.Items[n];
		arena_free(style->Name);
		arena_free(style);
	}
	arena_free(drawing->Layers.Table.Records.Items);
	arena_free(drawing->TextStyles.Table.Records.Items);
	arena_free(drawing->Entities.Items);
	arena_free(drawing->EntityLayers.Items);
	arena_free(drawing->Processor.Commands.Items);
	DestroySelection(&drawing->Selection);
}

AbLayerTable *GetLayerTable(AbDrawing *drawing) { return &drawing->Layers; }
AbTextStyleTable *GetTextStyleTable(AbDrawing *drawing) { return &drawing->TextStyles; }
AbLayer *GetCurrentLayer(AbDrawing *drawing) { return drawing->CurrentLayer; }

/* Entities go into the layer's drawing; each entity is in a drawing once. */
void AddEntityToLayer(AbLayer *layer, AbEntity *ent, int isNew)
{
	(void)isNew;
	AbDrawing *drawing = layer->Drawing;
	if (list_index(&drawing->Entities, ent) >= 0)
		return;
	list_add(&drawing->Entities, ent);
	list_add(&drawing->EntityLayers, layer);
}

/* Mode bits choose entities by their layer: 1 visible, 2 hidden, 4 unlocked, 8 locked. */
void SetDrawingSelection(AbDrawing *drawing, AbSelection *sel, int mode)
{
	sel->Entities.Count = 0;
	for (int n = 0; n < drawing->Entities.Count; n++) {
		AbLayer *layer = drawing->EntityLayers.Items[n];
		if ((mode & (layer->Visible ? 1 : 2)) && (mode & (layer->Locked ? 8 : 4)))
			list_add(&sel->Entities, drawing->Entities.Items[n]);
	}
}

/* The region to redraw grows to take in each invalidated box. */
void SetDrawingBounds(AbDrawing *drawing, AbBounds3D *b, int flags)
{
	(void)flags;
	AbBounds3D *r = &drawing->Invalid;
	if (r->x1 == r->x2 && r->y1 == r->y2 && r->z1 == r->z2) {
		*r = *b;
		return;
	}
	bounds_fit(r, b->x1, b->y1, b->z1);
	bounds_fit(r, b->x2, b->y2, b->z2);
}

void *GetViewportWindow(AbCommandProcessor *proc) { return proc->Viewport; }

AbCommand *ConstructCommand(AbCommand *com, AbDrawing *drawing)
{
	memset(com, 0, sizeof(*com));
	com->PredecessorDrawing = drawing;
	com->Kind = COMMAND_MANAGED;
	return com;
}

/* The processor whose commands AbSystemYieldControl serves: the last one a command joined. */
static AbCommandProcessor *active_processor;

int AddCancelingCommand(AbCommandProcessor *proc, AbCommand *com)
{
	list_add(&proc->Commands, com);
	active_processor = proc;
	return 1;
}

static void leave_processor(AbCommand *com)
{
	if (active_processor)
		list_remove(&active_processor->Commands, com);
}

void DestroyCommand(AbCommand *com) { leave_processor(com); }

AbComGetPoint *ConstructGetPointCommand(AbComGetPoint *gp, const char *prompt)
{
	memset(gp, 0, sizeof(*gp));
	gp->Command.Kind = COMMAND_GETPOINT;
	gp->Prompt = arena_strdup(prompt);
	return gp;
}

void DestroyGetPointCommand(AbComGetPoint *gp)
{
	leave_processor(&gp->Command);
	arena_free(gp->Prompt);
}

void AbCommandDelete(AbCommand *com)
{
	if (!com)
		return;
	if (com->Kind == COMMAND_GETPOINT)
		DestroyGetPointCommand((AbComGetPoint *)com);
	else
		DestroyCommand(com);
	arena_free(com);
}

/* ---- The command line: the engine owns standard input and output. ---- */

static char *utf16_to_utf8_string(const unsigned short *text)
{
	size_t length = 0;
	while (text[length])
		length++;
	char *s = arena_alloc(length * 3 + 1), *out = s;
	for (; *text; text++) {
		unsigned c = *text;
		if (c < 0x80)
			*out++ = (char)c;
		else if (c < 0x800) {
			*out++ = (char)(0xC0 | c >> 6);
			*out++ = (char)(0x80 | (c & 0x3F));
		} else {
			*out++ = (char)(0xE0 | c >> 12);
			*out++ = (char)(0x80 | (c >> 6 & 0x3F));
			*out++ = (char)(0x80 | (c & 0x3F));
		}
	}
	*out = 0;
	return s;
}

void ShowPrompt(AbDrawing *drawing, int type, const unsigned short *text)
{
	(void)drawing;
	if (type == 3)
		fputs("Error: ", stdout);
	else if (type == 2)
		fputs("Warning: ", stdout);
	char *s = utf16_to_utf8_string(text);
	fputs(s, stdout);
	fflush(stdout);
	arena_free(s);
}

/* Reads one line without its end; 0 at the end of input. */
int ReadCommandLine(char *buffer, int size)
{
	if (!fgets(buffer, size, stdin))
		return 0;
	buffer[strcspn(buffer, "\r\n")] = 0;
	return 1;
}

/* Serves the innermost command when it waits for input: a get-point command shows its prompt
   and takes one line. */
void AbSystemYieldControl(void)
{
	if (!active_processor || !active_processor->Commands.Count)
		return;
	AbCommand *com = active_processor->Commands.Items[active_processor->Commands.Count - 1];
	if (com->Kind != COMMAND_GETPOINT || com->FinishRequested || com->Cancelled)
		return;
	AbComGetPoint *gp = (AbComGetPoint *)com;
	char line[256], rest;
	double x, y, z = 0;
	fputs(gp->Prompt, stdout);
	fflush(stdout);
	if (!ReadCommandLine(line, sizeof line) || !line[strspn(line, " \t")] || !strcmp(line, "cancel"))
		com->Cancelled = 1;
	else if (sscanf(line, " %lf , %lf , %lf %c", &x, &y, &z, &rest) == 3
		|| (z = 0, sscanf(line, " %lf , %lf %c", &x, &y, &rest) == 2)) {
		gp->PtWorld.x = x;
		gp->PtWorld.y = y;
		gp->PtWorld.z = z;
		com->FinishRequested = 1;
	} else {
		puts("Invalid point: enter x,y or x,y,z, or an empty line to cancel.");
		fflush(stdout);
		return;
	}
	leave_processor(com);
}

/* ---- Registered commands ---- */

typedef struct { int VTable; } IAbCommandTarget;
typedef struct { IAbCommandTarget *Target; XStringA Name; unsigned int Flags, Mode; } AbComDesc;
typedef struct { PtrList Descriptions; } AbFuncMap;

static AbFuncMap command_map;

AbFuncMap *GetCommandMap(void) { return &command_map; }

IAbCommandTarget *ConstructCommandTarget(IAbCommandTarget *target)
{
	target->VTable = 1;
	return target;
}

AbComDesc *ConstructCommandDescription(AbComDesc *desc, IAbCommandTarget *target, XStringA *name, unsigned int flags, unsigned int mode)
{
	desc->Target = target;
	desc->Name.Buffer = (int)(intptr_t)arena_strdup((const char *)(intptr_t)name->Buffer);
	desc->Name.Length = name->Length;
	desc->Name.Capacity = name->Length + 1;
	desc->Flags = flags;
	desc->Mode = mode;
	return desc;
}

static AbComDesc *find_description(AbFuncMap *map, const char *name)
{
	for (int n = 0; n < map->Descriptions.Count; n++) {
		AbComDesc *desc = map->Descriptions.Items[n];
		if (!strcasecmp((const char *)(intptr_t)desc->Name.Buffer, name))
			return desc;
	}
	return NULL;
}

/* A name is filed once. */
unsigned char AddCommandDescription(AbFuncMap *map, AbComDesc *desc)
{
	if (find_description(map, (const char *)(intptr_t)desc->Name.Buffer))
		return 0;
	list_add(&map->Descriptions, desc);
	return 1;
}

IAbCommandTarget *FindCommandTarget(AbFuncMap *map, const char *name)
{
	AbComDesc *desc = find_description(map, name);
	return desc ? desc->Target : NULL;
}

const char *GetCommandName(AbFuncMap *map, int index)
{
	if (index < 0 || index >= map->Descriptions.Count)
		return NULL;
	return (const char *)(intptr_t)((AbComDesc *)map->Descriptions.Items[index])->Name.Buffer;
}

/* ---- Control: a drawing view in a host window; the stand-in draws nothing on screen. ---- */

typedef struct { int left, top, right, bottom; } CRect;
typedef struct { AbDrawing *Drawing; int OwnsDrawing; void *Window; CRect Rect; } AbControl;

AbControl *ConstructControl(AbControl *control)
{
	memset(control, 0, sizeof(*control));
	return control;
}

/* Handed no drawing, the control makes one of its own, which it destroys with itself. */
unsigned char CreateControl(AbControl *control, CRect rect, void *window, AbDrawing *drawing, void *manager)
{
	(void)manager;
	control->Window = window;
	control->Rect = rect;
	control->OwnsDrawing = drawing == NULL;
	control->Drawing = drawing ? drawing : ConstructDrawing(arena_alloc(sizeof(AbDrawing)));
	return 1;
}

void SetControlRect(AbControl *control, CRect rect) { control->Rect = rect; }

/* Nothing is drawn on screen, so there is nothing to repaint. */
void InvalidateControl(AbControl *control) { (void)control; }

AbDrawing *GetControlDrawing(AbControl *control) { return control->Drawing; }

void DestroyControl(AbControl *control)
{
	if (control->OwnsDrawing) {
		DestroyDrawing(control->Drawing);
		arena_free(control->Drawing);
	}
	control->Drawing = NULL;
}

/* ---- Rendering: the drawing's lines in their colours, on black, into an RGBA bitmap. ---- */

typedef struct { AbDrawing *Drawing; } AbSpecialRender;
typedef struct { AbPoint3D Center; double Size, Angle; } AbViewDescription;
typedef struct { int x1, y1, x2, y2; } Rect2I;
typedef struct { int Width, Height; unsigned int Pixels[]; } Bitmap;
typedef struct { unsigned int Data1; unsigned short Data2, Data3; unsigned long long Data4; } GUID;
typedef struct { FILE *Stream; } DiskFile;

AbSpecialRender *ConstructSpecialRender(AbSpecialRender *render, AbDrawing *drawing)
{
	render->Drawing = drawing;
	return render;
}

void DestroySpecialRender(AbSpecialRender *render) { (void)render; }

AbViewDescription *ConstructViewDescription(AbViewDescription *view)
{
	memset(view, 0, sizeof(*view));
	view->Size = 1;
	return view;
}

void DestroyViewDescription(AbViewDescription *view) { (void)view; }

Rect2I *ConstructRect(Rect2I *rect, int x1, int y1, int x2, int y2)
{
	rect->x1 = x1; rect->y1 = y1; rect->x2 = x2; rect->y2 = y2;
	return rect;
}

static void plot(Bitmap *bmp, Rect2I clip, int x, int y, unsigned int colour)
{
	if (x >= clip.x1 && x < clip.x2 && y >= clip.y1 && y < clip.y2 && x >= 0 && y >= 0 && x < bmp->Width && y < bmp->Height)
		bmp->Pixels[y * bmp->Width + x] = colour;
}

/* The view's centre sits mid-bitmap, y up, Size model units across the shorter side. */
static void to_pixel(AbViewDescription *view, Bitmap *bmp, AbPoint3D *p, double *px, double *py)
{
	double scale = (bmp->Width < bmp->Height ? bmp->Width : bmp->Height) / view->Size;
	double dx = p->x - view->Center.x, dy = p->y - view->Center.y;
	double c = cos(-view->Angle), s = sin(-view->Angle);
	*px = bmp->Width / 2.0 + (dx * c - dy * s) * scale;
	*py = bmp->Height / 2.0 - (dx * s + dy * c) * scale;
}

static void draw_line(Bitmap *bmp, Rect2I clip, double x1, double y1, double x2, double y2, unsigned int colour)
{
	int steps = (int)ceil(fmax(fabs(x2 - x1), fabs(y2 - y1)));
	if (steps > 100000)
		steps = 100000;
	for (int n = 0; n <= steps; n++) {
		double t = steps ? (double)n / steps : 0;
		plot(bmp, clip, (int)floor(x1 + (x2 - x1) * t), (int)floor(y1 + (y2 - y1) * t), colour);
	}
}

/* By-layer and by-block colours draw in white. */
static unsigned int entity_colour(AbEntity *ent)
{
	AbColor c = ent->Color;
	if (c.Index < -2)
		c.Index = 7;
	return GetColorRgba(&c);
}

Bitmap *RenderToBitmap(AbSpecialRender *render, AbViewDescription *view, int width, int height, Rect2I clip, AbSelection *only)
{
	if (width <= 0 || height <= 0 || view->Size <= 0)
		return NULL;
	Bitmap *bmp = arena_alloc(sizeof(Bitmap) + (size_t)width * height * 4);
	if (!bmp)
		return NULL;
	bmp->Width = width;
	bmp->Height = height;
	for (int n = 0; n < width * height; n++)
		bmp->Pixels[n] = 0xFF000000u;
	PtrList *ents = only ? &only->Entities : &render->Drawing->Entities;
	for (int n = 0; n < ents->Count; n++) {
		AbEntity *ent = ents->Items[n];
		if (ent->Kind != KIND_LINE)
			continue;
		AbLine *l = (AbLine *)ent;
		double x1, y1, x2, y2;
		to_pixel(view, bmp, &l->P1, &x1, &y1);
		to_pixel(view, bmp, &l->P2, &x2, &y2);
		draw_line(bmp, clip, x1, y1, x2, y2, entity_colour(ent));
	}
	return bmp;
}

/* PNG is the one encoder; its id is the first word of the answer. */
int GetEncoderClsid(XStringW *mime, GUID *clsid)
{
	const unsigned short *text = (const unsigned short *)(intptr_t)mime->Buffer;
	const char *png = "image/png";
	for (int n = 0; png[n] || text[n]; n++)
		if (text[n] != (unsigned short)png[n])
			return -1;
	memset(clsid, 0, sizeof(*clsid));
	clsid->Data1 = 0x557CF406;
	return 0;
}

DiskFile *ConstructDiskFile(DiskFile *file)
{
	file->Stream = NULL;
	return file;
}

unsigned char OpenDiskFile(DiskFile *file, const unsigned short *path, const unsigned short *mode)
{
	char *name = utf16_to_utf8_string(path), *how = utf16_to_utf8_string(mode);
	file->Stream = fopen(name, how);
	arena_free(name);
	arena_free(how);
	return file->Stream != NULL;
}

void CloseDiskFile(DiskFile *file)
{
	if (file->Stream)
		fclose(file->Stream);
	file->Stream = NULL;
}

void DestroyDiskFile(DiskFile *file) { CloseDiskFile(file); }

/* Returns 0 when written, as the bitmap library's status does. */
int SaveBitmap(Bitmap *bmp, GUID *encoder, DiskFile *file, float quality)
{
	(void)quality;
	if (encoder->Data1 != 0x557CF406 || !file->Stream)
		return 2;
	png_structp png = png_create_write_struct(PNG_LIBPNG_VER_STRING, NULL, NULL, NULL);
	png_infop info = png ? png_create_info_struct(png) : NULL;
	if (!info || setjmp(png_jmpbuf(png))) {
		png_destroy_write_struct(&png, &info);
		return 1;
	}
	png_init_io(png, file->Stream);
	png_set_IHDR(png, info, bmp->Width, bmp->Height, 8, PNG_COLOR_TYPE_RGBA, PNG_INTERLACE_NONE,
		PNG_COMPRESSION_TYPE_DEFAULT, PNG_FILTER_TYPE_DEFAULT);
	png_write_info(png, info);
	for (int y = 0; y < bmp->Height; y++)
		png_write_row(png, (png_const_bytep)(bmp->Pixels + (size_t)y * bmp->Width));
	png_write_end(png, info);
	png_destroy_write_struct(&png, &info);
	return fflush(file->Stream) == 0 ? 0 : 1;
}

/* ---- The GIS parts: script engine bases, compile errors and the shared engine ---- */

/* GisNet's ScriptEngine and GisScript's Engine start with these bases. */
typedef struct { int VTable; } IScriptEngine;
typedef struct { int VTable; } IScript;
/* GisNet names the description string NativeString; it is laid out as an XStringA. */
typedef struct { int Severity, Line, ColumnStart, ColumnEnd; XStringA Description; } CompileError;

void __crt_dll_initialize(void);

IScriptEngine *ScriptEngineConstruct(IScriptEngine *engine)
{
	engine->VTable = 1;
	return engine;
}

CompileError *CompileErrorConstruct(CompileError *error)
{
	memset(error, 0, sizeof *error);
	return error;
}

IScript *ConstructScript(IScript *script)
{
	script->VTable = 1;
	return script;
}

/* GisScript.Engine's constructor: the script base is all of it. */
IScript *ConstructEngine(IScript *engine) { return ConstructScript(engine); }

/* What EnsureEngine runs before it builds the engine: the runtime start of the script DLL. */
void nj(void *globals)
{
	(void)globals;
	__crt_dll_initialize();
}

/* ---- Application and runtime ---- */

typedef struct { char *AppName; int Running; } CWinApp;

CWinApp *ConstructWinApp(CWinApp *app, const char *name)
{
	app->AppName = arena_strdup(name ? name : "");
	app->Running = 0;
	return app;
}

void DestroyWinApp(CWinApp *app) { arena_free(app->AppName); }
void WinAppDestruct(CWinApp *app) { DestroyWinApp(app); }
int BaseInitInstance(CWinApp *app) { app->Running = 1; return 1; }
int WinAppInitInstance(CWinApp *app) { return BaseInitInstance(app); }
int BaseExitInstance(CWinApp *app) { app->Running = 0; return 0; }
int WinAppExitInstance(CWinApp *app) { return BaseExitInstance(app); }
void DestroyPlugin(void *plugin) { (void)plugin; }
int AlbionInitialize(int p0) { (void)p0; return 1; }
void AlbionShutdown(void) { fflush(stdout); }
void __crt_dll_initialize(void) { }
void __crt_dll_terminate(void) { fflush(stdout); }
