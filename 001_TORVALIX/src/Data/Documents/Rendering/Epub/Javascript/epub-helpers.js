// Helpers that EpubPageRenderer runs in the web view after a part is loaded. Every rectangle is
// "left,top,right,bottom" in whole pixels, relative to the first div (the column box), so that
// column n of the part starts at n times the page scroll increment.

function epubOrigin() {
    var box = document.getElementsByTagName('div')[0].getBoundingClientRect();
    return { left: box.left, top: box.top };
}

function epubRect(r, origin) {
    return Math.round(r.left - origin.left) + ',' + Math.round(r.top - origin.top) + ',' +
        Math.round(r.right - origin.left) + ',' + Math.round(r.bottom - origin.top);
}

function epubContent() {
    var divs = document.getElementsByTagName('div');
    for (var i = 0; i < divs.length; i++) {
        if (divs[i].className == 'ReclassedBody') {
            return divs[i];
        }
    }
    return document.body;
}

// The source of the part's only image when the part holds one image and no text; otherwise null.
function getOnlyImageSource() {
    var content = epubContent();
    var text = content.textContent.replace(/\s+/g, '');
    var images = content.getElementsByTagName('img');
    if (text.length > 0 || images.length != 1) {
        return null;
    }
    return images[0].getAttribute('src');
}

// One line per record: "b" starts a block, "a:<id>" an anchor, "i:<rect>:<alt>" an image and
// "<rect>:<word>" a word. A word that runs on across an element boundary (a drop cap) has U+0008
// in the line before the boundary and at the start of the word after it.
function getWordRectangles() {
    var origin = epubOrigin();
    var lines = [];
    var range = document.createRange();
    var lastWordOpen = false;

    function walk(node) {
        if (node.nodeType == 3) {
            var text = node.nodeValue;
            var re = /\S+/g;
            var match;
            while ((match = re.exec(text)) != null) {
                range.setStart(node, match.index);
                range.setEnd(node, match.index + match[0].length);
                var r = range.getBoundingClientRect();
                var word = match[0];
                if (match.index == 0 && lastWordOpen && lines.length > 0) {
                    lines[lines.length - 1] += '\u0008';
                    word = '\u0008' + word;
                }
                lines.push(epubRect(r, origin) + ':' + word);
                lastWordOpen = (match.index + match[0].length == text.length);
            }
            if (/\s$/.test(text)) {
                lastWordOpen = false;
            }
            return;
        }
        if (node.nodeType != 1) {
            return;
        }
        var name = node.nodeName.toLowerCase();
        if (name == 'script' || name == 'style' || name == 'head') {
            return;
        }
        var display = window.getComputedStyle(node, null).display;
        if (display != 'inline') {
            lines.push('b');
            lastWordOpen = false;
        }
        var id = node.getAttribute('id') || (name == 'a' ? node.getAttribute('name') : null);
        if (id) {
            lines.push('a:' + id);
        }
        if (name == 'img') {
            lines.push('i:' + epubRect(node.getBoundingClientRect(), origin) + ':' + (node.getAttribute('alt') || ''));
            lastWordOpen = false;
            return;
        }
        for (var child = node.firstChild; child != null; child = child.nextSibling) {
            walk(child);
        }
    }

    walk(epubContent());
    return lines.join('\n');
}

// One line per link: "<rect>;<rect>...:<href>", a rectangle for each line the link covers.
function getHyperlinkLocations() {
    var origin = epubOrigin();
    var lines = [];
    var links = epubContent().getElementsByTagName('a');
    for (var i = 0; i < links.length; i++) {
        var href = links[i].getAttribute('href');
        var rects = links[i].getClientRects();
        if (!href || rects.length == 0) {
            continue;
        }
        var parts = [];
        for (var j = 0; j < rects.length; j++) {
            parts.push(epubRect(rects[j], origin));
        }
        lines.push(parts.join(';') + ':' + href);
    }
    return lines.join('\n');
}

// One line per audio or video placeholder image: "<rect>:a:<path>" or "<rect>:v:<path>".
function getMediaLocations() {
    var origin = epubOrigin();
    var lines = [];
    var images = epubContent().getElementsByTagName('img');
    for (var i = 0; i < images.length; i++) {
        var alt = images[i].getAttribute('alt') || '';
        var type = alt.indexOf('__AUDIO__:') == 0 ? 'a' : (alt.indexOf('__VIDEO__:') == 0 ? 'v' : null);
        if (type) {
            lines.push(epubRect(images[i].getBoundingClientRect(), origin) + ':' + type + ':' + alt.substring(10));
        }
    }
    return lines.join('\n');
}

// Keeps tables inside their column: text wraps instead of running past the column's edge.
function postProcessTables() {
    var tables = document.getElementsByTagName('table');
    for (var i = 0; i < tables.length; i++) {
        tables[i].style.maxWidth = '95%';
        tables[i].style.tableLayout = 'fixed';
        tables[i].style.wordWrap = 'break-word';
    }
    return '';
}
